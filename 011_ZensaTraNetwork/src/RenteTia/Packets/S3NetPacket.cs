using System;
using System.Text;

namespace ZensaTra.Network.RenteTia.Packets
{
    /// <summary>
    /// The base of every S3Net packet (UDP port 17740). Each packet starts with a 24-byte header,
    /// all numbers little-endian:
    /// <code>
    ///  0  8 bytes  ID "S3Net" followed by three zero bytes
    ///  8  2 bytes  opcode (<see cref="OpCodes"/>; a reply sets OpCodes.ReplyFlag)
    /// 10  2 bytes  protocol version (1)
    /// 12  4 bytes  payload length: the bytes after the header
    /// 16  8 bytes  reserved, zero
    /// </code>
    /// The payload follows at offset 24; its layout depends on the opcode.
    /// </summary>
    public class S3NetPacket
    {
        public const int HEADER_LENGTH = 24;
        private const ushort PROTOCOL_VERSION = 1;
        private static readonly byte[] ID = Encoding.ASCII.GetBytes("S3Net\0\0\0");

        protected byte[] _pktData;

        public S3NetPacket(OpCodes opCode) : this(opCode, 0) { }

        public S3NetPacket(OpCodes opCode, byte[] payload) : this(opCode, payload, payload.Length) { }

        public S3NetPacket(OpCodes opCode, byte[] buf, int len) : this(opCode, len)
        {
            Array.Copy(buf, 0, _pktData, HEADER_LENGTH, len);
        }

        /// <param name="size">the payload size, after the header</param>
        protected S3NetPacket(OpCodes opCode, int size)
        {
            _pktData = new byte[HEADER_LENGTH + size];
            ID.CopyTo(_pktData, 0);
            FillUshortIntoByteArray((ushort)opCode, _pktData, 8);
            FillUshortIntoByteArray(PROTOCOL_VERSION, _pktData, 10);
            FillUintIntoByteArray((uint)size, _pktData, 12);
        }

        /// <param name="datagram">a received packet, kept as it is</param>
        protected S3NetPacket(byte[] datagram)
        {
            _pktData = datagram;
        }

        public OpCodes OpCode => (OpCodes)ReadUshortFromByteArray(_pktData, 8);

        public byte[] PacketBytes => _pktData;

        /// <summary>
        /// The bytes after the header.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                byte[] payload = new byte[_pktData.Length - HEADER_LENGTH];
                Array.Copy(_pktData, HEADER_LENGTH, payload, 0, payload.Length);
                return payload;
            }
        }

        /// <summary>
        /// The typed packet in a datagram, or null where it is no S3Net packet.
        /// </summary>
        public static S3NetPacket Parse(byte[] data)
        {
            if (data == null || data.Length < HEADER_LENGTH) return null;
            for (int i = 0; i < ID.Length; i++)
                if (data[i] != ID[i]) return null;
            switch ((OpCodes)ReadUshortFromByteArray(data, 8))
            {
                case OpCodes.S3DPBWrite | OpCodes.ReplyFlag:
                case OpCodes.S3DPBWriteEx | OpCodes.ReplyFlag:
                    return new S3NetDPBWriteReplyPacket(data);
                case OpCodes.S3DPBRead | OpCodes.ReplyFlag:
                    return new S3NetDPBReadReplyPacket(data);
                case OpCodes.S3DPBCapabilities | OpCodes.ReplyFlag:
                    return new S3NetDPBCapabilitiesReplyPacket(data);
                case OpCodes.NodeReply:
                    return new S3NetNodeReplyPacket(data);
                default:
                    return new S3NetReplyPacket(data);
            }
        }

        public override string ToString()
        {
            return OpCode + " (" + _pktData.Length + " bytes)";
        }

        /// <summary>A raw result code as ErrorCodes; codes it does not name are Undefined.</summary>
        protected static RenteTia.ErrorCodes ToErrorCode(uint rawCode)
        {
            return Enum.IsDefined(typeof(RenteTia.ErrorCodes), rawCode) ? (RenteTia.ErrorCodes)rawCode : RenteTia.ErrorCodes.Undefined;
        }

        protected static uint ReadUintFromByteArray(byte[] data, int pos)
        {
            return (uint)(data[pos] | data[pos + 1] << 8 | data[pos + 2] << 16 | data[pos + 3] << 24);
        }

        protected static void FillUintIntoByteArray(uint value, byte[] data, int pos)
        {
            data[pos] = (byte)value;
            data[pos + 1] = (byte)(value >> 8);
            data[pos + 2] = (byte)(value >> 16);
            data[pos + 3] = (byte)(value >> 24);
        }

        protected static ushort ReadUshortFromByteArray(byte[] data, int pos)
        {
            return (ushort)(data[pos] | data[pos + 1] << 8);
        }

        protected static void FillUshortIntoByteArray(ushort value, byte[] data, int pos)
        {
            data[pos] = (byte)value;
            data[pos + 1] = (byte)(value >> 8);
        }
    }
}
