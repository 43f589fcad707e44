using System;
using System.Net;
using System.Threading;

namespace ZensaTra.Network.ArtNet
{
    /// <summary>
    /// The Art-Net endpoint of one interface: sends DMX to the nodes found by polling and hands
    /// received DMX to listeners.
    /// </summary>
    public class ArtNet
    {
        /// <summary>
        /// Art-Net port addresses have 15 bits.
        /// </summary>
        private const int PORT_ADDRESS_COUNT = 0x8000;
        private const int POLL_INTERVAL_MS = 3000;
        /// <summary>
        /// The first poll waits this long, so a caller can set BroadcastEndpoint first.
        /// </summary>
        private const int FIRST_POLL_DELAY_MS = 200;

        private ArtNetSender _sender;
        private ArtNetReceiver _receiver;
        private Timer _pollTimer;

        public IPAddress InterfaceIP { get; }

        /// <summary>
        /// Where polls and broadcast DMX go; the Art-Net broadcast by default.
        /// </summary>
        public IPEndPoint BroadcastEndpoint { get; set; } = ArtNetConstants.IPENDPOINT_BROADCAST;

        /// <summary>
        /// The node endpoint of each universe (port address), null where no node outputs it.
        /// </summary>
        public IPEndPoint[] DetectedAddresses { get; } = new IPEndPoint[PORT_ADDRESS_COUNT];

        /// <param name="interfaceIP">the local interface to send and receive on</param>
        /// <param name="pollNodes">true to look for nodes (an output interface)</param>
        public ArtNet(IPAddress interfaceIP, bool pollNodes)
        {
            InterfaceIP = interfaceIP;
            _sender = new ArtNetSender(this);
            try
            {
                _receiver = new ArtNetReceiver(this);
            }
            catch
            {
                _sender.Close();
                throw;
            }
            _receiver.Start();
            if (pollNodes)
                _pollTimer = new Timer(state => _sender?.SendPoll(), null, FIRST_POLL_DELAY_MS, POLL_INTERVAL_MS);
        }

        internal void AddNode(ArtNetNode node)
        {
            IPEndPoint endPoint = new IPEndPoint(node.IP, ArtNetConstants.UDPPORT);
            foreach (int universe in node.OutputUniverses)
                DetectedAddresses[universe] = endPoint;
        }

        public void AddDMXListener(IDMXListener listener)
        {
            _receiver.AddDMXListener(listener);
        }

        public void RemoveDMXListener(IDMXListener listener)
        {
            _receiver.RemoveDMXListener(listener);
        }

        public void SendArtDMX(UInt32 universe, byte[] dmx)
        {
            _sender.SendArtDMX(universe, dmx);
        }

        public void SendArtDMX(UInt32 universe, byte[] dmx, int channelCount)
        {
            _sender.SendArtDMX(universe, dmx, channelCount);
        }

        public void BroadcastArtDMX(UInt16 universe, byte[] dmx, int start, int length)
        {
            _sender.BroadcastArtDMX(universe, dmx, start, length);
        }

        public void Close()
        {
            if (_pollTimer != null)
            {
                using (ManualResetEvent stopped = new ManualResetEvent(false))
                {
                    _pollTimer.Dispose(stopped);
                    stopped.WaitOne();
                }
                _pollTimer = null;
            }
            _receiver?.Close();
            _receiver = null;
            _sender?.Close();
            _sender = null;
        }
    }
}
