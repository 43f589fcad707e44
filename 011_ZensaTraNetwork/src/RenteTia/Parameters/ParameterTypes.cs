using System;

namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// Each value equals the high-nibble mask of the parameter IDs, so id &amp; 0xF000 gives the
    /// type; for example 0x2003 &amp; 0xF000 gives Uint16.
    /// </summary>
    public enum ParameterTypes : ushort
    {
        Unknown = 0x0000,         //0 unknown value type
        Uint8   = 0x1000,          //uint8 value no endianess issued
        Uint16  = 0x2000,          //uint16 value no endianess issued
        Uint32  = 0x3000,           //uint32 value no endianess issued
        ADC     = 0x4000,            // 16bit value, endianess is cared for
        UUID    = 0x5000,           // 16 byte array (device UUID)
        String  = 0x6000,             // byte array interpreted as ASCII
        Version = 0x7000,            // three byte Version Number
    }
}
