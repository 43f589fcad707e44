/*
 * Declares what a play manager offers: current time, a wait count and closing.
 */
namespace NetworkPlayer
{
    interface IPlayManager
    {
        uint CurrentTime { get; }

        int LastWaitCount { get;}

        void Close();
    }
}
