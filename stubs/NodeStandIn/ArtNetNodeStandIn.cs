// Stand-in for an LED network node (a device): the Art-Net side. It answers ArtPoll with an
// ArtPollReply that names its IP and output universes, reports each ArtDmx it receives and can
// send ArtDmx itself, as a lighting console does.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZensaTra.Network.ArtNet;

namespace NodeStandIn
{
    public class ArtNetNodeStandIn : IDisposable
    {
        public const int PORT = 6454;
        private const ushort OP_POLL = 0x2000, OP_POLLREPLY = 0x2100, OP_DMX = 0x5000;
        private static readonly byte[] ID = Encoding.ASCII.GetBytes("Art-Net\0");

        private readonly UdpClient _socket;
        private readonly Thread _thread;
        private volatile bool _running = true;

        public IPAddress IP { get; }
        public int[] Universes { get; }

        /// <summary>Raised on the receive thread for each ArtDmx.</summary>
        public event Action<ArtDMXPacket> DmxReceived;

        public ArtNetNodeStandIn(IPAddress ip, int[] universes)
        {
            IP = ip;
            Universes = universes;
            _socket = new UdpClient(new IPEndPoint(ip, PORT));
            _socket.Client.ReceiveTimeout = 200;
            _thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "Art-Net stand-in" };
            _thread.Start();
        }

        private void ReceiveLoop()
        {
            while (_running)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = _socket.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                // Only ArtPoll and ArtDmx get an answer or a report; other Art-Net operations that
                // a real node handles are dropped here.
                if (data.Length < 12 || !data.Take(8).SequenceEqual(ID)) continue;
                ushort opCode = (ushort)(data[8] | data[9] << 8);
                if (opCode == OP_POLL)
                {
                    // one reply holds up to four universes of one net and sub-net
                    foreach (var subNet in Universes.GroupBy(u => u >> 4))
                        for (int i = 0; i < subNet.Count(); i += 4)
                        {
                            byte[] reply = CreatePollReply(subNet.Skip(i).Take(4).ToArray());
                            _socket.Send(reply, reply.Length, new IPEndPoint(from.Address, PORT));
                        }
                    Console.WriteLine("ArtPoll from " + from.Address + ": replied");
                }
                else if (opCode == OP_DMX && data.Length >= 18)
                {
                    ArtDMXPacket packet = new ArtDMXPacket(data);
                    Console.WriteLine($"ArtDmx universe {packet.Universe} length {packet.Length}: {string.Join(" ", packet.Data.Take(8))}");
                    DmxReceived?.Invoke(packet);
                }
            }
        }

        /// <summary>An ArtPollReply as the Art-Net specification lays it out; manufacturer "LE".</summary>
        private byte[] CreatePollReply(int[] universes)
        {
            byte[] reply = new byte[239];
            ID.CopyTo(reply, 0);
            reply[8] = (byte)(OP_POLLREPLY & 0xFF);
            reply[9] = (byte)(OP_POLLREPLY >> 8);
            IP.GetAddressBytes().CopyTo(reply, 10);
            reply[14] = PORT & 0xFF;
            reply[15] = PORT >> 8;
            reply[18] = (byte)(universes[0] >> 8 & 0x7F);
            reply[19] = (byte)(universes[0] >> 4 & 0x0F);
            reply[24] = (byte)'E';
            reply[25] = (byte)'L';
            Encoding.ASCII.GetBytes("Node stand-in").CopyTo(reply, 26);
            reply[173] = (byte)universes.Length;
            for (int i = 0; i < universes.Length; i++)
            {
                reply[174 + i] = 0x80;
                reply[190 + i] = (byte)(universes[i] & 0x0F);
            }
            return reply;
        }

        /// <summary>Sends the channels as one ArtDmx to target:6454.</summary>
        public void SendDmx(IPAddress target, ushort universe, byte[] channels)
        {
            // Sequence and Physical stay zero, and the data is not padded to the even length from
            // 2 to 512 that the Art-Net specification asks of ArtDmx.
            byte[] packet = new byte[18 + channels.Length];
            ID.CopyTo(packet, 0);
            packet[8] = (byte)(OP_DMX & 0xFF);
            packet[9] = (byte)(OP_DMX >> 8);
            packet[11] = 14;
            packet[14] = (byte)(universe & 0xFF);
            packet[15] = (byte)(universe >> 8);
            packet[16] = (byte)(channels.Length >> 8);
            packet[17] = (byte)(channels.Length & 0xFF);
            channels.CopyTo(packet, 18);
            _socket.Send(packet, packet.Length, new IPEndPoint(target, PORT));
        }

        public void Dispose()
        {
            _running = false;
            _thread.Join();
            _socket.Close();
        }
    }
}
