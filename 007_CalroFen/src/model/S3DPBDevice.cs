/*
 * Models a device found behind an S3 port, built only through two Create factories that return
 * null when the data cannot produce a device. The byte-array overload parses the capabilities and
 * hands off to the other overload, which requires a product string in the info bytes.
 */
using ZensaTra.DPB;
using ZensaTra.Network.RenteTia;

namespace CalroFen.model
{
    public class S3DPBDevice
    {
        public S3Port ParentPort { get; }
        public byte TTL { get; }
        public string ProductType { get; }
        public DPBCapabilities Capabilities { get; }
        public byte[] Info { get; private set; }

        private S3DPBDevice(S3Port port, byte ttl, string type, DPBCapabilities cap, byte[] info)
        {
            ParentPort = port;
            TTL = ttl;
            ProductType = type;
            Capabilities = cap;
            Info = info;
        }

        public static S3DPBDevice Create(S3Port port, byte ttl, byte[] capabilities, byte[] info)
        {
            S3DPBDevice dev = null;

            // Any exception, whether from parsing the capabilities or from the inner Create, is
            // swallowed and gives null.
            try
            {
                DPBCapabilities caps = new DPBCapabilities(capabilities);
                dev = Create(port, ttl, caps, info);
            }
            catch
            {
                dev = null;
            }

            return dev;
        }

        public static S3DPBDevice Create(S3Port port, byte ttl, DPBCapabilities cap, byte[] info)
        {
            S3DPBDevice dev = null;

            string productType = DPBInfoByteParser.GetInfoAsString(info, DPBInfoByteParser.InfoIDs.ProductString);
            // Without a product string no device is built, and the caller gets null.
            if (productType != null)
            {
                dev = new S3DPBDevice(port, ttl, productType, cap, info);
            }

            return dev;
        }
    }
}
