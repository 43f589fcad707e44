/*
 * Declares S3FirmwareUploader, a public class whose only member is a parameterless constructor.
 */
using System.Security.Policy;
using ZensaTra.Network;
using System.Net.Sockets;

namespace CalroFen
{
    public class S3FirmwareUploader
    {
        public S3FirmwareUploader() { }
    }
}
