using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia.Packets
{
    /// <summary>
    /// A reply whose payload starts with its result code (4 bytes); data may follow, such as the
    /// firmware check's progress in the last byte.
    /// </summary>
    public class S3NetReplyPacket : S3NetPacket
    {
        public ErrorCodes ErrorCode => ToErrorCode(ErrorCodeRAW);

        public uint ErrorCodeRAW
        {
            get { return _pktData.Length >= HEADER_LENGTH + 4 ? ReadUintFromByteArray(_pktData, HEADER_LENGTH) : (uint)ErrorCodes.Undefined; }
        }

        public S3NetReplyPacket(OpCodes opCode, ErrorCodes error, params byte[] data)
            : base(opCode, 4 + data.Length)
        {
            FillUintIntoByteArray((uint)error, _pktData, HEADER_LENGTH);
            data.CopyTo(_pktData, HEADER_LENGTH + 4);
        }

        public S3NetReplyPacket(byte[] pkt) : base(pkt) { }
    }
}
