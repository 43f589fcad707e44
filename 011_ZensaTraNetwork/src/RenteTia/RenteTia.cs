using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZensaTra.Network.RenteTia.Packets;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// The S3Net endpoint of one local interface: finds nodes, sends packets and sync.
    /// </summary>
    public class RenteTia
    {
        public const int UDP_PORT = 17740;

        /// <summary>
        /// Result codes of S3Net replies (a uint on the wire).
        /// </summary>
        public enum ErrorCodes : uint
        {
            ReplyOK = 0,
            /// <summary>The last fragment of a reply.</summary>
            ReplyOKLast = 1,
            /// <summary>Still working; the reply carries the progress.</summary>
            ReplyProgress = 2,
            ParameterError = 3,
            Undefined = 0xFF,

            NoError = ReplyOK,
            LastFragment = ReplyOKLast,
            MoreNotSet = ReplyOKLast
        }

        private UdpClient _udp;
        private Thread _thReceiver;
        private volatile bool _running;

        /// <summary>
        /// Where broadcast requests and sync go; the S3Net broadcast by default.
        /// </summary>
        public IPEndPoint BroadcastEndpoint { get; set; } = new IPEndPoint(IPAddress.Broadcast, UDP_PORT);

        /// <summary>
        /// Raised on the receive thread for each S3Net packet received.
        /// </summary>
        public event EventHandler<S3NetPacketReceivedEventArgs> PacketReceivedEvent;

        /// <param name="localIP">the local interface</param>
        /// <param name="receivePackets">true to receive the nodes' packets (PacketReceivedEvent)</param>
        /// <param name="useS3NetPort">true to bind the S3Net port itself, false for a free port</param>
        public RenteTia(IPAddress localIP, bool receivePackets, bool useS3NetPort)
        {
            _udp = new UdpClient(new IPEndPoint(localIP, useS3NetPort ? UDP_PORT : 0));
            if (receivePackets)
            {
                _running = true;
                _thReceiver = new Thread(ReceiverLoop) { Name = "S3Net receiver thread", IsBackground = true };
                _thReceiver.Start();
            }
        }

        public void BroadcastInfoRequest()
        {
            Send(new S3NetPacket(OpCodes.InfoRequest), BroadcastEndpoint);
        }

        public void SendInfoRequest(IPAddress node)
        {
            Send(new S3NetPacket(OpCodes.InfoRequest), new IPEndPoint(node, UDP_PORT));
        }

        public void SendPacket(IPAddress node, S3NetPacket packet)
        {
            Send(packet, new IPEndPoint(node, UDP_PORT));
        }

        /// <summary>
        /// Tells all nodes that a frame is complete.
        /// </summary>
        public void BroadcastSync()
        {
            Send(new S3NetPacket(OpCodes.Sync), BroadcastEndpoint);
        }

        private void Send(S3NetPacket packet, IPEndPoint target)
        {
            _udp.Send(packet.PacketBytes, packet.PacketBytes.Length, target);
        }

        private void ReceiverLoop()
        {
            UdpClient udp = _udp;
            while (_running)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = udp.Receive(ref remote);
                }
                catch (SocketException)
                {
                    // an unreachable port is reported here on some systems; Close ends the loop
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                S3NetPacket packet = S3NetPacket.Parse(data);
                if (packet != null)
                    PacketReceivedEvent?.Invoke(this, new S3NetPacketReceivedEventArgs(remote.Address, packet));
            }
        }

        public void Close()
        {
            _running = false;
            _udp?.Close();
            _udp = null;
            _thReceiver?.Join();
            _thReceiver = null;
        }
    }
}
