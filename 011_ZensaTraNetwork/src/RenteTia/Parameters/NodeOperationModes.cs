/*
 * Operation modes a node can be set to, each stored as one byte and numbered consecutively from 0
 * through 33.
 */
namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// typical node modes
    /// </summary>
    public enum NodeOperationModes : byte
    {
        /// <summary>
        /// Zero, so an unset or default(NodeOperationModes) value reads as NoMode.
        /// </summary>
        NoMode                      = 0,                //default
        QuickDMX                    = 1,
        QuickNet                    = 2,
        ManualPatch                 = 3,
        ManualRGB                   = 4,
        GainSetup                   = 5,
        DemoFast                    = 6,
        DemoSlow                    = 7,
        InfoScreen                  = 8,
        Panel3CH                    = 9,
        Panel12CH                   = 10,
        Panel48CH                   = 11,
        Panel75CH                   = 12,
        Panel300CH                  = 13,
        Panel1200CH                 = 14,
        Panel15Line                 = 15,
        Panel30Line                 = 16,
        Panel60Line                 = 17,
        Panel15Col                  = 18,
        Panel30Col                  = 19,
        Panel60Col                  = 20,
        TestArtNetTX                = 21,
        TestArtNetMon               = 22,
        StreamPlay                  = 23,
        StreamRecord                = 24,
        StreamSetup                 = 25,
        TestOutputRigCheck          = 26,
        TestDMXRigCheck             = 27,
        ResetToFactoryDefaults      = 28,
        Update                      = 29,
        FileFirmwareUpdate          = 30,
        S3NetOnly                   = 31,
        ConfigDisplayAutoOff        = 32,
        PixelPatch                  = 33                //!!warning!! used as hardcoded artnet ids
    }
}
