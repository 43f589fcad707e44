/*
 * Event-argument type with no data beyond a parameterless constructor.
 */
using ZensaTra.Network.RenteTia.Packets;

namespace ZensaTra.Network.RenteTia
{
    class S3NetQueryFinishedEventArgs
    {
        public S3NetQueryFinishedEventArgs()
        {
        }
    }
}
