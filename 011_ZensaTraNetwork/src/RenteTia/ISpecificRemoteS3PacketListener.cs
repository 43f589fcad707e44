/*
 * Contract for objects receiving S3 packets tied to one RemoteIP.
 */
using ZensaTra.Network.RenteTia.Packets;
using System.Net;

namespace ZensaTra.Network.RenteTia
{
    public interface ISpecificRemoteS3PacketListener
    {
        IPAddress RemoteIP { get; }
        void PacketReceived(S3NetPacket s3Packet);
    }
}
