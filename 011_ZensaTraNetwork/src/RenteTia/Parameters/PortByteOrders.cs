/*
 * Byte codes for port byte order: 8-bit, or 16-bit with LSB or MSB first.
 */
namespace ZensaTra.Network.RenteTia.Parameters
{
    public enum PortByteOrders : byte
    {
        Order8Bit = 0x00,
        Order16BitLSB = 0x01,
        Order16BitMSB = 0x02
    }
}
