namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// S3Net operation codes (header bytes 8-9). A reply carries its request's code with
    /// <see cref="ReplyFlag"/> set.
    /// </summary>
    public enum OpCodes : ushort
    {
        InfoRequest = 0x0010,
        Sync = 0x0011,
        SetOpmode = 0x0020,
        NodeParameters = 0x0030,
        PortParameters = 0x0031,
        S3DPBRead = 0x0040,
        S3DPBWrite = 0x0041,
        S3DPBWriteEx = 0x0042,
        S3DPBCapabilities = 0x0043,
        FirmwarePrepareUpload = 0x0050,
        FirmwareData = 0x0051,
        FirmwareCheck = 0x0052,
        Reset = 0x0053,

        ReplyFlag = 0x8000,
        /// <summary>A node's answer to an info request: its description as XML.</summary>
        NodeReply = InfoRequest | ReplyFlag
    }
}
