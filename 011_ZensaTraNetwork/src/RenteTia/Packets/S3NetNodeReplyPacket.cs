using System.Text;

namespace ZensaTra.Network.RenteTia.Packets
{
    /// <summary>
    /// A node's answer to an info request; the payload is its description as UTF-8 XML.
    /// </summary>
    public class S3NetNodeReplyPacket : S3NetPacket
    {
        public string XMLInfo => Encoding.UTF8.GetString(_pktData, HEADER_LENGTH, _pktData.Length - HEADER_LENGTH).TrimEnd('\0');

        public S3NetNodeReplyPacket(string xml) : base(OpCodes.NodeReply, Encoding.UTF8.GetBytes(xml)) { }

        public S3NetNodeReplyPacket(byte[] pkt) : base(pkt) { }
    }
}
