using System;
using System.Linq;
using System.Text;

namespace ZensaTra.DPB
{
    /// <summary>
    /// The Iridispheres capabilities structure
    /// </summary>
    public class DPBCapabilities
    {
        /// <summary>
        /// The capabilities structure length
        /// </summary>
        private const int CAPABILITIES_STRUCT_LENGTH = 32;
        /// <summary>
        /// The capabilities structure length
        /// </summary>
        public const int BYTE_LENGTH = CAPABILITIES_STRUCT_LENGTH;

        private int _channelCount = 0;

        public const ushort VERSION = 3;

        /// <summary>
        /// The capabilities structure version
        /// </summary>
        public UInt16 Version { get; set; }
        /// <summary>
        /// The type of LED controlled by this device
        /// </summary>
        public DPB.LEDTypes LedType { get; set; }
        /// <summary>
        /// The number of LEDs controlled by this device
        /// </summary>
        public UInt16 NumberOfLeds { get; set; }
        /// <summary>
        /// Gets the number of channels controlled by this device.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public int ChannelCount { get { return _channelCount; } }
        /// <summary>
        /// The maximum current per luminary
        /// </summary>
        public UInt16 MaxCurrent { get; set; }
        /// <summary>
        /// A bit mask with the supported commands
        /// </summary>
        public CommandFlags SupportedCommands { get; set; }
        /// <summary>
        /// The size of the buffer used by this device to reply to commands
        /// </summary>
        public UInt16 ReplyBufferSize { get; set; }
        /// <summary>
        /// The supported baudrates as bit mask
        /// </summary>
        public UInt16 SupportedBaudrates { get; set; }
        /// <summary>
        /// The Forward Delay
        /// </summary>
        public UInt16 ForwardDelay { get; set; }
        /// <summary>
        /// Minimum MAB Time
        /// </summary>
        public UInt16 MinimumMarkAfterBreak { get; set; }
        /// <summary>
        /// Minimum break to break time.
        /// </summary>
        public UInt16 MinTxToTx { get; set; }
        /// <summary>
        /// Minimum TX to RX Time.
        /// </summary>
        public UInt16 MinTxToRx { get; set; }
        /// <summary>
        /// Minnimum RX to TX Time.
        /// </summary>
        public UInt16 MinRxToTx { get; set; }
        /// <summary>
        /// Indicates the minimal delay (in µs) between the latch command and the LEDs switching to the new values.
        /// </summary>
        public UInt16 MinimumLedOutputDelay { get; set; }

        /// <summary>
        /// Identifies the CPU type of the device firmware.
        /// </summary>
        public CPUType CpuType { get; set; }
        /// <summary>
        /// Identifies the Build major version of the firmware.
        /// </summary>
        public byte BuildMajor { get; set; }
        /// <summary>
        /// Identifies the Build minor version of the firmware.
        /// </summary>
        public byte BuildMinor { get; set; }
        /// <summary>
        /// Identifies the build revision number of the firmware.
        /// </summary>
        public UInt16 BuildRevision { get; set; }
        /// <summary>
        /// Construct a capabilities structure from a byte array
        /// </summary>
        /// <param name="data">The byte array</param>
        public DPBCapabilities(Byte[] data) : this(data, 0, data.Length)
        {
        }
        /// <summary>
        /// Construct a capabilities structure from a byte array
        /// </summary>
        /// <param name="data">The byte array</param>
        /// <param name="offset">The offset in the byte array</param>
        /// <param name="length">The length of the structure</param>
        public DPBCapabilities(Byte[] data, int offset, int length)
        {
            // Only the length is checked. The offset is not, so data must hold at least offset +
            // 32 bytes or the reads below throw IndexOutOfRangeException. The one-argument
            // constructor passes the whole array length, so that array must be exactly 32 bytes.
            if (length != CAPABILITIES_STRUCT_LENGTH)
                throw new ArgumentOutOfRangeException("A Capabilities structure consits of exactly " + CAPABILITIES_STRUCT_LENGTH + " Bytes");
            // Every 16-bit field uses two bytes, and DPBHelper.GetUShort sets their byte order.
            // These offsets and that order must match GetAsBytes, or a parse followed by
            // GetAsBytes no longer gives back the same bytes.
            Version = DPBHelper.GetUShort(data[offset], data[offset + 1]);

            // A value with no named LEDTypes member is kept as its plain number, not rejected.
            LedType = (DPB.LEDTypes)DPBHelper.GetUShort(data[offset + 2], data[offset + 3]);
            NumberOfLeds = DPBHelper.GetUShort(data[offset + 4], data[offset + 5]);
            // The numeric value of LedType counts as channels per LED, e.g. 10 LEDs with a LedType
            // value of 3 give 30 channels. This is only computed here, so setting NumberOfLeds or
            // LedType later leaves ChannelCount unchanged.
            _channelCount = NumberOfLeds * (ushort)LedType;
            MaxCurrent = DPBHelper.GetUShort(data[offset + 6], data[offset + 7]);

            // Bits with no named flag are kept and come back out of GetAsBytes.
            SupportedCommands = (CommandFlags)DPBHelper.GetUShort(data[offset + 8], data[offset + 9]);
            ReplyBufferSize = DPBHelper.GetUShort(data[offset + 10], data[offset + 11]);
            SupportedBaudrates = DPBHelper.GetUShort(data[offset + 12], data[offset + 13]);
            ForwardDelay = DPBHelper.GetUShort(data[offset + 14], data[offset + 15]);
            MinimumMarkAfterBreak = DPBHelper.GetUShort(data[offset + 16], data[offset + 17]);
            MinTxToTx = DPBHelper.GetUShort(data[offset + 18], data[offset + 19]);
            MinTxToRx = DPBHelper.GetUShort(data[offset + 20], data[offset + 21]);
            MinRxToTx = DPBHelper.GetUShort(data[offset + 22], data[offset + 23]);
            MinimumLedOutputDelay = DPBHelper.GetUShort(data[offset + 24], data[offset + 25]);
            CpuType = (CPUType)DPBHelper.GetUShort(data[offset + 26], data[offset + 27]);
            // The firmware major and minor versions are single bytes at 28 and 29. The revision
            // after them takes the last two bytes.
            BuildMajor = data[offset + 28];
            BuildMinor = data[offset + 29];
            BuildRevision = DPBHelper.GetUShort(data[offset + 30], data[offset + 31]);
        }
        /// <summary>
        /// The CPUTypes currently supported by Iridisphere devices.
        /// </summary>
        public enum CPUType : ushort
        {
            /// <summary>
            /// These numbers are the values read from and written to bytes 26–27, so renumbering
            /// them changes how records are read.
            /// </summary>
            LM3S3xx = 0,
            LM3S6xx = 1,
            /// <summary>
            /// STM32 F0 Mikrocontroller
            /// </summary>
            STM32F0xx = 0x0010
        }
        /// <summary>
        /// A bitmask enum that specifies which functions are available in this device.
        /// </summary>
        [Flags]
        public enum CommandFlags : ushort
        {
            /// <summary>
            /// The intensity command is supported
            /// </summary>
            Intensity = 0x0001,
            /// <summary>
            /// The raw image is supported
            /// </summary>
            Raw = 0x0002,
            /// <summary>
            /// The XY command is supported
            /// </summary>
            XYI = 0x0004,
            /// <summary>
            /// The latch command is supported
            /// </summary>
            Latch = 0x0008,
            /// <summary>
            /// The color management command is supported
            /// </summary>
            ColorManagement = 0x0010,
            /// <summary>
            /// 16-Bit Intensity for each channel is supported
            /// </summary>
            Intensity16 = 0x0020,
            /// <summary>
            /// Global Controls are supported.
            /// </summary>
            GlobalControl = 0x0040
        }
        /// <summary>
        /// Binary representation of the capabilities structure
        /// </summary>
        /// <returns></returns>
        public byte[] GetAsBytes()
        {
            // Every byte from 0 to 31 is written below, so no part of the record is left at its
            // zeroed default. ChannelCount is not stored, since the constructor derives it from
            // LedType and NumberOfLeds.
            Byte[] data = new Byte[CAPABILITIES_STRUCT_LENGTH];

            // Offsets and byte order must mirror the constructor so a record survives a parse and
            // rebuild unchanged.
            DPBHelper.InsertUShort(data, 0, Version);
            DPBHelper.InsertUShort(data, 2, (ushort)LedType);
            DPBHelper.InsertUShort(data, 4, NumberOfLeds);
            DPBHelper.InsertUShort(data, 6, MaxCurrent);

            DPBHelper.InsertUShort(data, 8, (UInt16)SupportedCommands);
            DPBHelper.InsertUShort(data, 10, ReplyBufferSize);
            DPBHelper.InsertUShort(data, 12, SupportedBaudrates);
            DPBHelper.InsertUShort(data, 14, ForwardDelay);
            DPBHelper.InsertUShort(data, 16, MinimumMarkAfterBreak);
            DPBHelper.InsertUShort(data, 18, MinTxToTx);
            DPBHelper.InsertUShort(data, 20, MinTxToRx);
            DPBHelper.InsertUShort(data, 22, MinRxToTx);
            DPBHelper.InsertUShort(data, 24, MinimumLedOutputDelay);
            DPBHelper.InsertUShort(data, 26, (ushort)CpuType);
            data[28] = BuildMajor;
            data[29] = BuildMinor;
            DPBHelper.InsertUShort(data, 30, BuildRevision);
            return data;
        }
        /// <summary>
        /// A human-readable description of the Led Type
        /// </summary>
        /// <returns></returns>
        override public string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // For example, 12 LEDs with MaxCurrent 350 give "#12 <LedType name>; 350mA". A LedType
            // with no named member prints as its number.
            sb.Append("#").Append(NumberOfLeds).Append(" ").Append(LedType.ToString()).Append("; ").Append(MaxCurrent).Append("mA");
            return sb.ToString();
        }
    }
}
