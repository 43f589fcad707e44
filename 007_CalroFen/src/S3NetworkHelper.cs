/*
 * Wraps one RenteTia connection bound to a network interface's IP and turns its node replies into
 * S3NodeReplied events. Setting NetworkInterface closes any earlier connection and builds a new
 * one, reapplying a stored broadcast endpoint and subscribing to incoming packets. Discovery goes
 * out either as a broadcast or as one info request per address. SendCommand sends a DPB write
 * packet to a node's IP, and Close drops the connection.
 */
using System;
using System.Net;
using System.Threading;
using CalroFen.model;
using ZensaTra.Network;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;


namespace CalroFen
{
    internal class S3NetworkHelper
    {
        private const int DEFAULT_DISCOVER_RETRIES = 5;

        private int _discoverRetries = DEFAULT_DISCOVER_RETRIES;
        private NetIF _networkInterface = null;
        private RenteTia _s3net = null;

        public int DiscoverRetries
        {
            get => _discoverRetries;
            set => _discoverRetries = value;
        }

        public NetIF NetworkInterface
        {
            get => _networkInterface;
            // The constructor also runs this, and a null interface throws on _networkInterface.IP.
            // Each assignment closes the old connection before building and subscribing to the new
            // one, so the helper listens on only one connection.
            set
            {
                _networkInterface = value;
                _s3net?.Close();
                _s3net = new RenteTia(_networkInterface.IP, true, false);
                if (_broadcastEndpoint != null) _s3net.BroadcastEndpoint = _broadcastEndpoint;
                _s3net.PacketReceivedEvent += PacketReceivedHandler;
            }
        }

        /// <summary>
        /// Stored so the endpoint survives a rebuild of the connection; a null value is stored but
        /// not pushed to a live connection.
        /// </summary>
        private IPEndPoint _broadcastEndpoint;
        /// <summary>
        /// Where node discovery is broadcast; null keeps the S3Net broadcast.
        /// </summary>
        public IPEndPoint BroadcastEndpoint
        {
            get => _s3net?.BroadcastEndpoint ?? _broadcastEndpoint;
            set
            {
                _broadcastEndpoint = value;
                if (_s3net != null && value != null) _s3net.BroadcastEndpoint = value;
            }
        }

        public delegate void S3NodeRepliedHandler(object sender, S3NodeRepliedEventArgs eArgs);
        public event S3NodeRepliedHandler S3NodeReplied;
        protected virtual void RaiseS3NodeRepliedEvent(ulong id, IPAddress ip, string xml)
        {
            S3NodeReplied?.Invoke(this, new S3NodeRepliedEventArgs(id, ip, xml));
        }

        internal S3NetworkHelper(NetIF networkInterface)
        {
            NetworkInterface = networkInterface;
        }

        public void DiscoverNodes()
        {
            _s3net?.BroadcastInfoRequest();
        }

        public void DiscoverNodes(IPAddress[] ips)
        {
            // Sends one request per address with a 10 ms pause after each, so 50 addresses take
            // about half a second; a null array throws.
            foreach(IPAddress ip in ips)
            {
                _s3net?.SendInfoRequest(ip);
                Thread.Sleep(10);
            }

        }

        public void Close()
        {
            try
            {
                _s3net?.Close();
            }
            finally
            {
                _s3net = null;
            }
        }

        /// <summary>
        /// Only NodeReply packets are handled: their XML is parsed for an ID together with the
        /// sender's IP, and a reply that yields ID 0 raises no event.
        /// </summary>
        private void PacketReceivedHandler(object o, S3NetPacketReceivedEventArgs eArgs)
        {
            if (eArgs.S3NetPacket.OpCode == OpCodes.NodeReply)
            {
                string xml = ((S3NetNodeReplyPacket)eArgs.S3NetPacket).XMLInfo;
                ulong id = S3Node.ParseID(xml, eArgs.RemoteIP);
                if (id != 0)
                {
                    RaiseS3NodeRepliedEvent(id, eArgs.RemoteIP, xml);
                }
            }
        }

        public void SendCommand(uint command, S3Node node, uint port, uint device, byte[] data)
        {
            S3NetDPBWritePacket sendPacket = new S3NetDPBWritePacket(port, device, command,
                2000, data);

            // Needs a live connection: after Close, _s3net is null and this throws.
            _s3net.SendPacket(node.IP, sendPacket);
        }
    }

    /// <summary>
    /// Carries the parsed node ID, the sender's IP and the raw XML from a reply to CalroFen's reply
    /// handler.
    /// </summary>
    internal class S3NodeRepliedEventArgs : EventArgs
    {
        public ulong NodeID { get; private set; }
        public string XML { get; private set; }
        public IPAddress IP { get; private set; }

        internal S3NodeRepliedEventArgs(ulong id, IPAddress ip, string xml)
        {
            NodeID = id; XML = xml; IP = ip;
        }
    }


}
