namespace ZensaTra.Network.RenteTia.Packets
{
    /// <summary>
    /// Asks a node for the capabilities of count devices of a port, from firstDevice on.
    /// Payload: port, first device, count (4 bytes each).
    /// </summary>
    public class S3NetDPBCapabilitiesPacket : S3NetPacket
    {
        public uint Port => ReadUintFromByteArray(_pktData, HEADER_LENGTH);
        public uint Device => ReadUintFromByteArray(_pktData, HEADER_LENGTH + 4);
        public uint Count => ReadUintFromByteArray(_pktData, HEADER_LENGTH + 8);

        public S3NetDPBCapabilitiesPacket(uint port, uint firstDevice, uint count)
            : base(OpCodes.S3DPBCapabilities, 12)
        {
            FillUintIntoByteArray(port, _pktData, HEADER_LENGTH);
            FillUintIntoByteArray(firstDevice, _pktData, HEADER_LENGTH + 4);
            FillUintIntoByteArray(count, _pktData, HEADER_LENGTH + 8);
        }

        public S3NetDPBCapabilitiesPacket(byte[] pkt) : base(pkt) { }
    }
}
