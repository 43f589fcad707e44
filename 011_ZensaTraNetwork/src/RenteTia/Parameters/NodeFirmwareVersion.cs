namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// A node's firmware version (three bytes on the wire).
    /// </summary>
    public class NodeFirmwareVersion
    {
        public byte Major { get; }
        public byte Minor { get; }
        public byte Revision { get; }

        public NodeFirmwareVersion(byte major, byte minor, byte revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        public override string ToString() => Major + "." + Minor + "." + Revision;
    }
}
