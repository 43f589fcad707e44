/*
 * Builds and reads the reply to a capabilities request: after the header come port, first device
 * and raw result code at fixed offsets, then one fixed-size DPBCapabilities block per device. The
 * building constructor sizes the payload from the array, while Capabilities derives the device
 * count from the datagram's length.
 */
using System;
using ZensaTra.DPB;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia.Packets
{
    /// <summary>
    /// The capabilities of devices of a port, from Device on. Payload: port, first device, result
    /// code (4 bytes each), then 32 bytes of <see cref="DPBCapabilities"/> per device.
    /// </summary>
    public class S3NetDPBCapabilitiesReplyPacket : S3NetPacket
    {
        private const int FIELDS_LENGTH = 12;

        public uint Port => ReadUintFromByteArray(_pktData, HEADER_LENGTH);
        public uint Device => ReadUintFromByteArray(_pktData, HEADER_LENGTH + 4);

        public ErrorCodes ErrorCode => ToErrorCode(ErrorCodeRAW);

        /// <summary>
        /// Reads at a fixed offset, so the datagram must hold all 12 field bytes.
        /// </summary>
        public uint ErrorCodeRAW => ReadUintFromByteArray(_pktData, HEADER_LENGTH + 8);

        public DPBCapabilities[] Capabilities
        {
            get
            {
                // Integer division drops a trailing partial block; for example, a payload of 12 +
                // 70 bytes with 32-byte blocks gives 70 / 32 = 2 devices.
                int count = (_pktData.Length - HEADER_LENGTH - FIELDS_LENGTH) / DPBCapabilities.BYTE_LENGTH;
                // Math.Max keeps the array length non-negative for a datagram shorter than its
                // fixed fields.
                DPBCapabilities[] caps = new DPBCapabilities[Math.Max(0, count)];
                for (int i = 0; i < caps.Length; i++)
                    caps[i] = new DPBCapabilities(_pktData, HEADER_LENGTH + FIELDS_LENGTH + i * DPBCapabilities.BYTE_LENGTH, DPBCapabilities.BYTE_LENGTH);
                return caps;
            }
        }

        public S3NetDPBCapabilitiesReplyPacket(uint port, uint firstDevice, ErrorCodes error, DPBCapabilities[] capabilities)
            : base(OpCodes.S3DPBCapabilities | OpCodes.ReplyFlag, FIELDS_LENGTH + capabilities.Length * DPBCapabilities.BYTE_LENGTH)
        {
            FillUintIntoByteArray(port, _pktData, HEADER_LENGTH);
            FillUintIntoByteArray(firstDevice, _pktData, HEADER_LENGTH + 4);
            FillUintIntoByteArray((uint)error, _pktData, HEADER_LENGTH + 8);
            for (int i = 0; i < capabilities.Length; i++)
                capabilities[i].GetAsBytes().CopyTo(_pktData, HEADER_LENGTH + FIELDS_LENGTH + i * DPBCapabilities.BYTE_LENGTH);
        }

        /// <summary>
        /// Keeps the received datagram, so each property call decodes it again; Capabilities builds
        /// new objects every time.
        /// </summary>
        public S3NetDPBCapabilitiesReplyPacket(byte[] pkt) : base(pkt) { }
    }
}
