using System;
using System.Collections.Generic;
using System.Net;

namespace ZensaTra.Network.ArtNet
{
    /// <summary>
    /// A node as its ArtPollReply describes it (offsets of the Art-Net specification).
    /// </summary>
    public class ArtNetNode
    {
        private const int POS_IP = 10;
        private const int POS_NETSWITCH = 18;
        private const int POS_SUBSWITCH = 19;
        private const int POS_ESTAMAN_LO = 24;
        private const int POS_ESTAMAN_HI = 25;
        private const int POS_NUMPORTS_LO = 173;
        private const int POS_PORTTYPES = 174;
        private const int POS_SWOUT = 190;
        private const byte PORTTYPE_OUTPUT = 0x80;

        /// <summary>The ESTA manufacturer code as two letters, high byte first.</summary>
        public string ManufacturerCode { get; }
        public IPAddress IP { get; }
        /// <summary>The port addresses (net, sub-net, universe) that the node outputs.</summary>
        public int[] OutputUniverses { get; }

        /// <param name="pollReply">an ArtPollReply; the buffer may be reused afterwards</param>
        public ArtNetNode(byte[] pollReply)
        {
            ManufacturerCode = new string(new[] { (char)pollReply[POS_ESTAMAN_HI], (char)pollReply[POS_ESTAMAN_LO] });
            byte[] ip = new byte[4];
            Array.Copy(pollReply, POS_IP, ip, 0, 4);
            IP = new IPAddress(ip);
            int netSub = (pollReply[POS_NETSWITCH] & 0x7F) << 8 | (pollReply[POS_SUBSWITCH] & 0x0F) << 4;
            List<int> universes = new List<int>();
            for (int i = 0; i < Math.Min(4, (int)pollReply[POS_NUMPORTS_LO]); i++)
            {
                if ((pollReply[POS_PORTTYPES + i] & PORTTYPE_OUTPUT) != 0)
                    universes.Add(netSub | (pollReply[POS_SWOUT + i] & 0x0F));
            }
            OutputUniverses = universes.ToArray();
        }
    }
}
