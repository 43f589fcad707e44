using System;

namespace ZensaTra.Network.ArtNet
{
    /// <summary>
    /// A received ArtDmx packet.
    /// </summary>
    public class ArtDMXPacket
    {
        /// <summary>The port address, little-endian at 14-15.</summary>
        public UInt16 Universe { get; }
        /// <summary>The channel count, big-endian at 16-17.</summary>
        public int Length { get; }
        /// <summary>The channels, copied out of the receive buffer.</summary>
        public byte[] Data { get; }

        public ArtDMXPacket(byte[] artDmx)
        {
            Universe = (UInt16)(artDmx[14] | artDmx[15] << 8);
            Length = Math.Min(artDmx[16] << 8 | artDmx[17], artDmx.Length - 18);
            Data = new byte[Length];
            Array.Copy(artDmx, 18, Data, 0, Length);
        }
    }
}
