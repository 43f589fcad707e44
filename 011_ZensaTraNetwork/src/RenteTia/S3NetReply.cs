namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// One device's reply to a broadcast query.
    /// </summary>
    public class S3NetReply
    {
        public byte Device { get; }
        public byte[] Reply { get; }

        public S3NetReply(byte device, byte[] reply)
        {
            Device = device;
            Reply = reply;
        }
    }
}
