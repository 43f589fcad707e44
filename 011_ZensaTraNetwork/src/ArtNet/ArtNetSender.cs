/*
 * Builds Art-Net packets and sends them from one UdpClient bound to the owner's interface address.
 * ArtDmx frames go to one address, to the owner's broadcast endpoint, or to per-universe entries
 * of the owner's DetectedAddresses table; ArtPoll, ArtSync and ArtAddress are also sent. Each
 * ArtDmx frame starts as a copy of the shared header, then gets the universe little-endian at
 * 14-15, the length big-endian at 16-17 and the data from byte 18. Poll and sync packets are built
 * once and cached. After Close, sends throw, except poll and sync, which swallow errors.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ZensaTra.Network.ArtNet
{
    public sealed class ArtNetSender
    {
        UdpClient _udpSender;
        ArtNet _anet;
        byte[] _pollCache = null;
        byte[] _syncCache = null;

        public ArtNetSender(ArtNet anet)
        {
            _anet = anet;
            _udpSender = new UdpClient();
            // Port 0 lets the OS pick the source port, so sending does not clash with a receiver
            // bound to 6454 on the same address.
            _udpSender.Client.Bind(new IPEndPoint(_anet.InterfaceIP, 0));
        }
        /// <summary>
        /// Sends length bytes of dmx from start to ip:6454, with no start-code byte skipped.
        /// Example: length 512 gives a 530-byte packet with 0x02 0x00 at 16-17.
        /// </summary>
        public void SendArtDMX(System.Net.IPAddress ip, UInt16 universe, Byte[] dmx, int start, int length)
        {
            byte[] packet = new byte[18 + length];
            Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);
            packet[14] = (byte)(universe & 0xff);
            packet[15] = (byte)(universe >> 8);
            packet[16] = ArtNetConstants.getHighByte((UInt32)length);
            packet[17] = ArtNetConstants.getLowByte((UInt32)length);
            Array.Copy(dmx, start, packet, 18, length);
            _udpSender.Send(packet, packet.Length, new IPEndPoint(ip, ArtNetConstants.UDPPORT));
        }

        /// <summary>
        /// The whole array is sent, so its length becomes the channel count.
        /// </summary>
        public void BroadcastArtDMX(UInt16 universe, Byte[] dmx)
        {
            BroadcastArtDMX(universe, dmx, 0, dmx.Length);
        }

        /// <summary>
        /// Builds the same frame as SendArtDMX(IPAddress, ...), but sends it to the owner's
        /// BroadcastEndpoint.
        /// </summary>
        public void BroadcastArtDMX(UInt16 universe, Byte[] dmx, int start, int length)
        {
            var dmxPacketHeader = ArtNetConstants.DMX_PACKET_HEADER;
            byte[] packet = new byte[18 + length];
            Array.Copy(dmxPacketHeader, packet, dmxPacketHeader.Length);
            packet[14] = (byte)(universe & 0xff);
            packet[15] = (byte)(universe >> 8);
            packet[16] = ArtNetConstants.getHighByte((UInt32)length);
            packet[17] = ArtNetConstants.getLowByte((UInt32)length);
            Array.Copy(dmx, start, packet, 18, length);
            _udpSender.Send(packet, packet.Length, _anet.BroadcastEndpoint);
        }

        /// <summary>
        /// Passes dmx.Length as channelCount, so dmx[0] is treated as a start code and dropped.
        /// </summary>
        public void SendArtDMX(UInt32 universe, byte[] dmx)
        {
            SendArtDMX(universe, dmx, dmx.Length);
        }

        /// <summary>
        /// Copies all of dmx from index 0. Universe UInt32.MaxValue sends to every detected
        /// address; any other universe indexes DetectedAddresses, and a null entry sends nothing.
        /// </summary>
        public void SendArtDMXWithoutStartCode(UInt32 universe, byte[] dmx)
        {
            int packetSize = dmx.Length;
            if (universe == UInt32.MaxValue)
            {
                // Broadcast
                byte[] packet = new byte[packetSize + 18];
                Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);
                packet[16] = (byte)(packetSize >> 8);
                packet[17] = (byte)(packetSize & 0xff);
                Array.Copy(dmx, 0, packet, 18, packetSize);

                // Each non-null entry i gets the same data with the universe field set to i; entry
                // 3 gets 0x03 0x00 at 14-15. The packet array is reused, and only those two bytes
                // change.
                for (int i = 0; i < _anet.DetectedAddresses.Length; i++)
                {
                    packet[14] = (byte)(i & 0xff);
                    packet[15] = (byte)(i >> 8);
                    if (_anet.DetectedAddresses[i] != null) _udpSender.Send(packet, packet.Length, _anet.DetectedAddresses[i]);
                }

            }
            else
            {
                if (_anet.DetectedAddresses[universe] != null)
                {
                    byte[] packet = new byte[packetSize + 18];
                    Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);
                    // Casting to byte keeps only bits 8-15 of the universe.
                    packet[14] = (byte)(universe & 0xff);
                    packet[15] = (byte)(universe >> 8);
                    packet[16] = (byte)(packetSize >> 8);
                    packet[17] = (byte)(packetSize & 0xff);
                    Array.Copy(dmx, 0, packet, 18, packetSize);

                    _udpSender.Send(packet, packet.Length, _anet.DetectedAddresses[universe]);

                }
            }
        }

        /// <summary>
        /// buffer holds a start code at index 0 followed by the channels, and channelCount includes
        /// it. Example: 513 sends buffer[1..512] with length 512 (0x02 0x00). channelCount must be
        /// at least 1, because Array.Copy rejects a negative length.
        /// </summary>
        public void SendArtDMX(UInt32 universe, byte[] buffer, int channelCount)
        {
            int packetSize = channelCount - 1;
            if (universe == UInt32.MaxValue)
            {
                // Broadcast
                byte[] packet = new byte[packetSize + 18];
                Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);
                packet[16] = (byte)(packetSize >> 8);
                packet[17] = (byte)(packetSize & 0xff);
                Array.Copy(buffer, 1, packet, 18, packetSize);

                // Same fan-out as in SendArtDMXWithoutStartCode: entry i receives universe i.
                for (int i = 0; i < _anet.DetectedAddresses.Length; i++)
                {
                    packet[14] = (byte)(i & 0xff);
                    packet[15] = (byte)(i >> 8);
                    if (_anet.DetectedAddresses[i] != null) _udpSender.Send(packet, packet.Length, _anet.DetectedAddresses[i]);
                }

            }
            else
            {
                if (_anet.DetectedAddresses[universe] != null)
                {
                    byte[] packet = new byte[packetSize + 18];
                    Array.Copy(ArtNetConstants.DMX_PACKET_HEADER, packet, ArtNetConstants.DMX_PACKET_HEADER.Length);
                    packet[14] = (byte)(universe & 0xff);
                    packet[15] = (byte)(universe >> 8);
                    packet[16] = (byte)(packetSize >> 8);
                    packet[17] = (byte)(packetSize & 0xff);
                    Array.Copy(buffer, 1, packet, 18, packetSize);

                    _udpSender.Send(packet, packet.Length, _anet.DetectedAddresses[universe]);

                }
            }
        }

        /// <summary>
        /// Built once: ID string, opcode 0x2000 low byte first (0x00 0x20), version bytes 0 then
        /// 14, and bytes 12-13 zero.
        /// </summary>
        public void SendPoll()
        {
            if (_pollCache == null)
            {
                byte[] packet = new byte[14];
                ArtNetConstants.FillInArtNetString(packet, 0);

                packet[ArtNetConstants.HEADERPOS_OP_LOW] = ArtNetConstants.getLowByte(ArtNetConstants.OPPOLL);
                packet[ArtNetConstants.HEADERPOS_OP_HIGH] = ArtNetConstants.getHighByte(ArtNetConstants.OPPOLL);

                packet[ArtNetConstants.HEADERPOS_PROTVER_LOW] = ArtNetConstants.getHighByte(ArtNetConstants.VERSION);
                packet[ArtNetConstants.HEADERPOS_PROTVER_HIGH] = ArtNetConstants.getLowByte(ArtNetConstants.VERSION);
                packet[12] = 0;//no diag messages;

                _pollCache = packet;
            }
            try
            {
                // Goes to the owner's broadcast endpoint, like BroadcastArtDMX.
                _udpSender.Send(_pollCache, _pollCache.Length, _anet.BroadcastEndpoint);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same scheme as SendPoll with opcode 0x5200; bytes 12-13 stay zero from the new array.
        /// </summary>
        public void SendSync()
        {
            if (_syncCache == null)
            {
                byte[] packet = new byte[14];
                ArtNetConstants.FillInArtNetString(packet, 0);

                packet[ArtNetConstants.HEADERPOS_OP_LOW] = ArtNetConstants.getLowByte(ArtNetConstants.OPSYNC);
                packet[ArtNetConstants.HEADERPOS_OP_HIGH] = ArtNetConstants.getHighByte(ArtNetConstants.OPSYNC);

                packet[ArtNetConstants.HEADERPOS_PROTVER_LOW] = ArtNetConstants.getHighByte(ArtNetConstants.VERSION);
                packet[ArtNetConstants.HEADERPOS_PROTVER_HIGH] = ArtNetConstants.getLowByte(ArtNetConstants.VERSION);

                _syncCache = packet;
            }
            try
            {
                _udpSender.Send(_syncCache, _syncCache.Length, _anet.BroadcastEndpoint);
            }
            catch
            {

            }
        }

        /// <summary>
        /// A 107-byte ArtAddress packet, all zero except the header and the byte at 100 + portNr.
        /// That byte carries newNr's low seven bits with bit 7 set, so newNr 5 gives 0x85. Only
        /// portNr 0-6 fits; a higher value throws IndexOutOfRangeException. The packet is sent
        /// unicast to ip:6454.
        /// </summary>
        public void SendReAddressOutput(IPAddress ip, byte portNr, byte newNr)
        {
            byte[] packet = new byte[107];
            ArtNetConstants.FillInArtNetString(packet, 0);

            packet[ArtNetConstants.HEADERPOS_OP_LOW] = ArtNetConstants.getLowByte(ArtNetConstants.OPADDRESS);
            packet[ArtNetConstants.HEADERPOS_OP_HIGH] = ArtNetConstants.getHighByte(ArtNetConstants.OPADDRESS);

            packet[ArtNetConstants.HEADERPOS_PROTVER_LOW] = ArtNetConstants.getHighByte(ArtNetConstants.VERSION);
            packet[ArtNetConstants.HEADERPOS_PROTVER_HIGH] = ArtNetConstants.getLowByte(ArtNetConstants.VERSION);

            packet[100 + portNr] = (byte)(newNr & 0x7f | 0x80);

            _udpSender.Send(packet, packet.Length, new IPEndPoint(ip, ArtNetConstants.UDPPORT));
        }

        /// <summary>
        /// A second call does nothing, because the field is already null.
        /// </summary>
        public void Close()
        {
            try
            {
                _udpSender?.Close();
            }
            finally
            {
                _udpSender = null;
            }
        }

    }
}
