/*
 * Contract for OSC receivers: the address strings they want, and a handler taking one OSCMessage.
 */
namespace ZensaTra.Network.OSC
{
    public interface IOSCListener
    { 
        string[] Addresses { get; }
        void HandleOSCEvent(OSCMessage message);
    }

}
