using System;

namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// node ids
    /// they have an 12bit value in LSB and an 4bit type identifier, denoted by the first hex character
    /// kinda watch out, they are doubled, cause they are 16bit values and the first byte in the given contents denotes the port
    /// </summary>
    public enum NodeParameterIDs : ushort
    {
        /// <summary>
        /// Reading an ID: 0x2003 is type 2, a 16-bit value, with index 3.
        /// </summary>
        Unkown                                  = 0x0000, //default value
//0x 1xxx--> 8bit value
        OperationMode                           = 0x1000,
        NetworkMode                             = 0x1001,
        SubnetMask                              = 0x1002,
        Mac                                     = 0x1003,
        GlobalControlBrightnessActive           = 0x1004,
        GlobalControlColorsActive               = 0x1005,
        GlobalControlStandbyActive              = 0x1006,
//0x 2xxx--> 16bit value
        ArtNetTimeout                           = 0x2000,
        sACNTimeout                             = 0x2001,
        GlobalControlBrightnessUniverse         = 0x2002,
        GlobalControlBrightnessStartChannel     = 0x2003,
        GlobalControlColorsUniverse             = 0x2004,
        GlobalControlColorsStartChannel         = 0x2005,
        GlobalControlStandbyUniverse            = 0x2006,
        GlobalControlStandbyStartChannel        = 0x2007,
//0x 3xxx--> 32bit value
        Serial                                  = 0x3000,
        IPAddress                               = 0x3001,
        ManualRGBValues                         = 0x3002,
        Uptime                                  = 0x3003,
//0x 4xxx--> 12bit (4095) ADC value
        Vmains                                  = 0x4000,
        VEarth                                  = 0x4001,
        CPUTemperature                          = 0x4002,
//0x 5xxx--> Byte16 UUID (device UID / 96bits)
        DeviceUUID                              = 0x5000,
        BootloaderUUID                          = 0x5001,
//0x 6xxx--> String
        ProductName                             = 0x6000,
        BuildDate                               = 0x6001,
        ShortName                               = 0x6002,
        LongName                                = 0x6003,
//0x 7xxx--> Version
        DeviceVersion                           = 0x7000,
        BootloaderVersion                       = 0x7001,
        //max
        NODE_PARAMETER_MAX                      = 0x7002
        
    }
}
