/*
 * Shared Art-Net protocol values for the sender and the receivers: the ID string, UDP port 6454,
 * opcodes, header offsets and a 14-byte ArtDmx header template. The template is filled once and
 * copied into each outgoing frame. The byte helpers split and join 16-bit words, and callers read
 * the little-endian opcode as getWord(data[9], data[8]).
 */
using System;
using System.Text;

namespace ZensaTra.Network.ArtNet
{
    internal static class ArtNetConstants
    {
        internal const UInt32 VERSION = 14;
        internal static readonly byte[] BYTES_ARTNET = Encoding.ASCII.GetBytes("Art-Net");
        /// <summary>
        /// Built by a field initializer; UDPPORT is a compile-time constant, so declaring it later
        /// does not matter.
        /// </summary>
        internal static readonly System.Net.IPEndPoint IPENDPOINT_BROADCAST = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, UDPPORT);
        internal const int UDPPORT = 6454;

        internal const UInt32 OPPOLL = 0x2000;
        internal const UInt32 OPPOLLREPLY = 0x2100;
        internal const UInt32 OPOUTPUT = 0x5000;
        /// <summary>
        /// The two bytes of OPOUTPUT (0x5000) in the order they appear on the wire: low at 8, high
        /// at 9.
        /// </summary>
        internal const byte OP_OUTPUT_LOW = 0x00;
        internal const byte OP_OUTPUT_HIGH = 0x50;
        internal const UInt32 OPADDRESS = 0x6000;
        internal const UInt32 OPINPUT = 0x7000;
        internal const UInt32 OPVIDEOSETUP = 0xa010;
        internal const UInt32 OPVIDEOPALETTE = 0xa020;
        internal const UInt32 OPVIDEODATA = 0xa040;
        internal const UInt32 OPMACMASTER = 0xf000;
        internal const UInt32 OPMACSLAVE = 0xf100;
        internal const UInt32 OPFIRMWAREMASTER = 0xf200;
        internal const UInt32 OPFIRMWAREREPLY = 0xf300;
        internal const UInt32 OPSYNC = 0x5200;


        /// <summary>
        /// The opcode is stored low byte first at 8 and 9. The protocol version is stored high byte
        /// first, so byte 10 holds 0 and byte 11 holds 14 despite the LOW/HIGH names.
        /// </summary>
        public const int HEADERPOS_OP_LOW = 8;
        public const int HEADERPOS_OP_HIGH = 9;
        public const int HEADERPOS_PROTVER_LOW = 10;
        public const int HEADERPOS_PROTVER_HIGH = 11;

        /// <summary>
        /// Senders copy this into a fresh array before setting universe and length, so it stays an
        /// unchanged 14-byte template.
        /// </summary>
        internal static readonly byte[] DMX_PACKET_HEADER = new byte[14];

        /// <summary>
        /// Layout: bytes 0-6 hold the ID string and 7 its zero terminator. Bytes 8-9 hold opcode
        /// 0x5000 low byte first, 10-11 hold version 14 high byte first, and 12-13 stay zero.
        /// </summary>
        static ArtNetConstants()
        {
            byte[] stuff = Encoding.ASCII.GetBytes("Art-Net");
            for (int i = 0; i < stuff.Length; i++)
                DMX_PACKET_HEADER[i] = stuff[i];
            DMX_PACKET_HEADER[7] = 0;
            DMX_PACKET_HEADER[8] = 0;
            DMX_PACKET_HEADER[9] = 80; //0x50
            DMX_PACKET_HEADER[HEADERPOS_PROTVER_LOW] = 0;
            DMX_PACKET_HEADER[HEADERPOS_PROTVER_HIGH] = 14;
            DMX_PACKET_HEADER[12] = 0;
            DMX_PACKET_HEADER[13] = 0;
        }

        internal static byte getHighByte(UInt32 i)
        {
            UInt32 ret = i & 0xff00;
            return (byte)(ret >> 8);
        }

        internal static byte getLowByte(UInt32 i)
        {
            UInt32 ret = i & 0x00ff;
            return (byte)ret;
        }

        /// <summary>
        /// Example: getWord(0x50, 0x00) gives 0x5000.
        /// </summary>
        internal static UInt32 getWord(byte highByte, byte lowByte)
        {
            UInt32 val = highByte;
            val <<= 8;
            return val + lowByte;
        }

        /// <summary>
        /// Needs seven bytes from pos. With pos 0 on a new 14-byte packet it writes bytes 0-6 and
        /// leaves byte 7 as the zero terminator.
        /// </summary>
        internal static void FillInArtNetString(byte[] data, int pos)
        {
            if ((pos + 7) > data.Length) throw new ArgumentOutOfRangeException("filling would break array length with given pos");
            Array.Copy(BYTES_ARTNET, 0, data, pos, BYTES_ARTNET.Length);
        }
    }
}
