namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// Same scheme as the node IDs: the high nibble is the value type and the low 12 bits the
    /// index.
    /// </summary>
    public enum PortParameterIDs : ushort
    {
        Unknown                 = 0x0000,   //default 
        //0x1XXX --> byte
        OutputMode              = 0x1000,   
        MasterIntensity         = 0x1001,
        ColorGainRed            = 0x1002,
        ColorGainGreen          = 0x1003,
        ColorGainBlue           = 0x1004,
        CombineMode             = 0x1005,   // the automatically detect pixel patch
        OutputDataActive        = 0x1006,   // sets on and off the complete DMX/ArtNet ouput
        PowerActive             = 0x1007,   // sets generatl port power
        SpeedMaximum            = 0x1008,   // get the maximum possible outut speed in baud
        SpeedCurrent            = 0x1009,   // get or set the current output speed in baud
        UniverseMaximum         = 0x100A,   // gets the amount of possible virtual universes
        UniverseCurrent         = 0x100B,   // gets or sets the patched universe
        /// <summary>
        /// Zero devices may mean no load or a fault; negative values signal non-DMX conditions.
        /// </summary>
        DevicesFound            = 0x100C,   // amount of dmx devices found on a port, if 0 we can assume no load, or break or failure, negative values define things other than DMX
        DevicesPatched          = 0x100D,   // the recent device? counted devices
        FuseFault               = 0x100E,   // true false
        ArtNetByteOrder         = 0x100F,   // get or set byte order for artnet
        sACNByteOrder           = 0x1010,   // get or set byte srder for sacn

        //0x2XXX --> 16bit
        ArtNetUniverse          = 0x2000,   // get or set universe for artnet
        sACNUniverse            = 0x2001,   //get or set 
        StartChannel            = 0x2002,   //start channel for artnet receive, affects serialization on e.g. pixelstrips or rgb
        CurrentActual           = 0x2003,   // measured current
        CurrentMaximum          = 0x2004,   // currently allowed current

        //0x4XXX --> ADC
        OutputVoltage           = 0x4000,   //voltage with load
        OutputCurrent           = 0x4001,   //current measured at terminal

        //max
        PORT_PARAMETER_MAX      = 0x4002
    }
}
