/*
 * Byte codes for a node's network addressing mode; DHCP is zero.
 */
namespace ZensaTra.Network.RenteTia.Parameters
{
    public enum NetworkMode : byte
    {
        DHCP = 0x00,
        ArtNet2 = 0x01,
        ArtNet10 = 0x02,
        Manual = 0x03,
    }
}
