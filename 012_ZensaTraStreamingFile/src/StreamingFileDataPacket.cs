namespace ZensaTra.StreamingFile
{
    /// <summary>
    /// One universe of one frame.
    /// </summary>
    public class StreamingFileDataPacket
    {
        /// <summary>Milliseconds from the start of the stream.</summary>
        public uint TimeStamp { get; }
        /// <summary>The Art-Net universe to send to; UInt32.MaxValue sends to every node.</summary>
        public uint IDReversed { get; }
        /// <summary>The start code 0, then the channels.</summary>
        public byte[] Data { get; }

        internal StreamingFileDataPacket(uint timeStamp, uint idReversed, byte[] data)
        {
            TimeStamp = timeStamp;
            IDReversed = idReversed;
            Data = data;
        }
    }
}
