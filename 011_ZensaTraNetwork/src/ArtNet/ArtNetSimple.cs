/*
 * A minimal Art-Net endpoint for polling nodes and sending DMX. Setting NetworkInterface binds a
 * UdpClient to that interface's IP on port 6454 and starts a thread that raises PollReplyReceived
 * for each ArtPollReply. Every send uses that socket, so the property must be set before
 * SendPacket or SendPoll. DMX frames are prepared with CreateDMXPacket and sent with SendPacket,
 * which only writes the universe. Close clears the flag and closes the socket but does not join
 * the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZensaTra.Network.ArtNet
{
    /// <summary>
    /// simple artnet io for dmx via artnet exchange includeing poll, poll reply and dmx out
    /// usage: create instance, set networkinterface property to nif of physical interface to be used, register eventhandler to PollReplyReceived
    /// event
    /// </summary>
    public class ArtNetSimple
    {
        NetIF _nif;
        /// <summary>
        /// Teardown order matters: clear _running, close the socket so the blocked Receive throws
        /// and the loop exits, then join, and only then create the new socket and thread. A null
        /// value throws at value.IP after the old socket is already closed.
        /// </summary>
        public NetIF NetworkInterface { get { return _nif; } set { _nif = value;
                if (_running) _running = false;
                if (_socket != null) {
                    try { _socket.Close(); } finally { _socket = null; }
                }
                if (_thReceiver != null) { try { _thReceiver.Join(); } finally { _thReceiver = null; } }
                _socket = new UdpClient(new IPEndPoint(value.IP, ArtNetConstants.UDPPORT));
                _thReceiver = new Thread(ReceiverLoop);
                _running = true;
                _thReceiver.Start();
            } }


        UdpClient _socket;
        Thread _thReceiver;
        /// <summary>
        /// volatile, so the receiver thread sees the flag cleared by the setter or by Close.
        /// </summary>
        private volatile bool _running=false;

        /// <summary>
        /// Invoked on the receiver thread. Because it is a plain delegate field, assigning with =
        /// replaces earlier handlers.
        /// </summary>
        public EventHandler<PollReply> PollReplyReceived;

        public ArtNetSimple()
        {
            
        }

        
        /// <summary>
        /// Overwrites bytes 14-15 of packet in place with the universe, low byte first, so one
        /// CreateDMXPacket buffer can be reused across universes. The packet goes to ip:6454.
        /// </summary>
        public void SendPacket(IPAddress ip, UInt16 universe, byte[] packet)
        {
            packet[14] = (byte)(universe & 0xff);
            packet[15] = (byte)(universe >> 8);
            _socket.Send(packet, packet.Length, new IPEndPoint(ip, ArtNetConstants.UDPPORT));
        }

        public void SendPoll()
        {
            byte[] packet = new byte[14];
            ArtNetConstants.FillInArtNetString(packet, 0);
            packet[8] = ArtNetConstants.getLowByte(ArtNetConstants.OPPOLL);
            packet[9] = ArtNetConstants.getHighByte(ArtNetConstants.OPPOLL);
            packet[10] = ArtNetConstants.getHighByte(ArtNetConstants.VERSION);
            packet[11] = ArtNetConstants.getLowByte(ArtNetConstants.VERSION);
            packet[12] = 0;
            System.Diagnostics.Debug.WriteLine("sent poll");
            try
            {
                _socket.Send(packet, packet.Length, ArtNetConstants.IPENDPOINT_BROADCAST);
            }   
            catch
            {

            }
        }

        /// <summary>
        /// receiving loop. runs on own thread. looking for poll replys and parse them
        /// </summary>
        void ReceiverLoop()
        {
            // Receive has no timeout, so the loop notices a cleared _running only after the socket
            // is closed.
            while (_running)
            {
                try
                {
                    IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] packet = _socket.Receive(ref anyIP);
                    HandlePacket(packet, anyIP.Address);
                }
                catch (Exception)
                {

                }
            }
        }

        void HandlePacket(byte[] data, IPAddress remoteIP)
        {
            // Datagrams shorter than 10 bytes throw here or at the indexing below, and
            // ReceiverLoop swallows the exception.
            if (Encoding.ASCII.GetString(data, 0, 7) != "Art-Net") return;
            UInt32 opcode = ArtNetConstants.getWord(data[9], data[8]);
            switch (opcode)
            {
                case ArtNetConstants.OPPOLLREPLY:
                    ArtNetNode anetNode = new ArtNetNode(data);
                    NotifyPollReplyReceived(new PollReply(anetNode,remoteIP));
                    break;

            }
        }

        void NotifyPollReplyReceived(PollReply reply)
        {
            PollReplyReceived?.Invoke(this, reply);
        }

        public void Close()
        {
            _running = false;
            try
            {
                _socket?.Close();
            }
            finally
            {
                _socket = null;
            }
        }



        /// <summary>
        /// Example: 512 gives a 530-byte array with the header and 0x02 0x00 at 16-17. The universe
        /// at 14-15 is left zero for SendPacket, and the channel data from byte 18 is left zero for
        /// the caller.
        /// </summary>
        public static byte[] CreateDMXPacket(UInt16 dataLength)
        {
            if (dataLength > 512) throw new ArgumentOutOfRangeException("maximum data length is 512");
            byte[] packet = new byte[18+dataLength];
            Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);

            packet[16] = ArtNetConstants.getHighByte(dataLength);
            packet[17] = ArtNetConstants.getLowByte(dataLength);

            
            return packet;
        }


    }


    
    /// <summary>
    /// reference to node reply and its senders IP, since the poll replies node info contains no wellformed IPaddress for our nif
    /// </summary>
    public class PollReply
    {
        public ArtNetNode Node { get; }
        public IPAddress NodeIP { get; }

        public PollReply(ArtNetNode node, IPAddress ip)
        {
            Node = node;
            NodeIP = ip;
        }

    }
}
