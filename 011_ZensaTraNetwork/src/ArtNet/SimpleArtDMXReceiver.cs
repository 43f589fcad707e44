/*
 * Receives ArtDmx frames on one interface's address at UDP 6454 and raises DMXReceived for each
 * one on its own thread. A 500 ms receive timeout wakes the loop regularly, so Stop can end it by
 * clearing the flag and joining while the socket stays open, and Start then restarts on the same
 * socket. Close also shuts down and closes the socket. The file also declares IDMXListener, the
 * channel slice that ArtNetReceiver matches against frames.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZensaTra.Network.ArtNet
{
    public class SimpleArtDMXReceiver
    {
        public delegate void DMXReceivedHandler(ArtDMXPacket pkt);
        public event DMXReceivedHandler DMXReceived;

        public bool IsRunning { get { return _running; } }

        Socket _soReceiver;
        Thread _thReceiver;

        byte[] _rcvBuffer;

        private bool _running = false;


        public SimpleArtDMXReceiver(NetIF nif)
        {
            _soReceiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _soReceiver.ReceiveBufferSize = 800000;
            IPEndPoint _endPoint = new IPEndPoint(nif.IP, ArtNetConstants.UDPPORT);
            _soReceiver.Bind(_endPoint);
            
            // On timeout Receive throws a SocketException, which ReceiverLoop logs before
            // rechecking _running. Stop therefore waits at most one timeout plus any handler in
            // progress.
            _soReceiver.ReceiveTimeout = 500;
            _rcvBuffer = new byte[2048];
        }

        public void Start()
        {
            _running = true;
            _thReceiver = new Thread(ReceiverLoop);
            _thReceiver.Name = "ArtNet receiver thread";
            _thReceiver.Start();
        }

        public void Stop()
        {
            _running = false;
            if (_thReceiver != null)
            {
                try
                {
                    _thReceiver.Join();
                }
                finally
                {
                    _thReceiver = null;
                }
            }
        }

        public void Close()
        {
            _running = false;
            if (_soReceiver != null)
            {
                try
                {
                    // Shutting down and closing makes a pending Receive fail at once instead of
                    // waiting for the timeout.
                    _soReceiver.Shutdown(SocketShutdown.Receive);
                    _soReceiver.Close();
                }
                finally
                {
                    _soReceiver = null;
                }
            }

            if (_thReceiver != null)
            {
                try
                {
                    _thReceiver.Join();
                }
                finally
                {
                    _thReceiver = null;
                }
            }
        }

        void ReceiverLoop()
        {
            while (_running)
            {
                try
                {
                    int count = _soReceiver.Receive(_rcvBuffer);
                    if (count > 8)
                    {
                        Parse(_rcvBuffer, count);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("SimpleArtDMXReceiver Socket Exception:\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// parse incomming data here
        /// </summary>
        /// <param name="data"></param>
        void Parse(byte[] data, int length)
        {
            //check headerstring
            if (Encoding.ASCII.GetString(data, 0, 7) != "Art-Net") return;
            // The opcode's low byte is at 8 and its high byte at 9. Only 0x5000 is passed on;
            // other opcodes are dropped.
            UInt32 opcode = ArtNetConstants.getWord(data[9], data[8]);
            switch (opcode)
            {               
                case ArtNetConstants.OPOUTPUT:
                    RaisePacketReceived(new ArtDMXPacket(data));
                    break;
            }
        }

        void RaisePacketReceived(ArtDMXPacket pkt)
        {
            // Handlers run on the receiver thread and delay the next Receive.
            DMXReceived?.Invoke(pkt);
        }       
    }

    /// <summary>
    /// ArtNetReceiver copies ChannelCount bytes from offset 18 + StartChannel of frames whose
    /// universe low byte equals Universe. It does so only when StartChannel + ChannelCount fits
    /// within the frame's channel count.
    /// </summary>
    public interface IDMXListener
    {
        int Universe { get; }
        int StartChannel { get; }
        int ChannelCount { get; }

        void DMXUpdate(byte[] channels);
    }
}
