/*
 * Unit tests for the DPB data types. They cover color-management parameters through bytes and
 * profile files, capability and result blocks parsed from raw bytes, packed frames with their CRC,
 * and the communication parameter structure.
 */
using System;
using System.IO;
using Xunit;
using ZensaTra.DPB;

namespace ZensaTra.Tests
{
    public class DPBTests
    {
        [Fact]
        public void ProfileSurvivesBytesAndProfileFile()
        {
            var profile = DPBColorManagementParameters.PROFILE_SRGB.GetCopy();
            profile.TargetIntensity = 50;
            // the percentage goes out on the device's scale, where 100 % is 65000
            Assert.Equal(32500, BitConverter.ToUInt16(profile.GetBytes(), 36));
            // Equality of the whole parameter set is what proves the round trip.
            Assert.Equal(profile, DPBColorManagementParameters.CreateFromBytes(profile.GetBytes()));

            string file = Path.GetTempFileName();
            try
            {
                profile.SaveAsProfile(file);
                Assert.Equal(profile, DPBColorManagementParameters.LoadFromProfile(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void UndefinedCalculationSystemOrShortBlockGivesNull()
        {
            byte[] bytes = DPBColorManagementParameters.PROFILE_CCW.GetBytes();
            // Overwriting offset 18 must make CreateFromBytes return null instead of throwing, and
            // so must a block of only 10 bytes.
            bytes[18] = 0x42;
            Assert.Null(DPBColorManagementParameters.CreateFromBytes(bytes));
            Assert.Null(DPBColorManagementParameters.CreateFromBytes(new byte[10]));
        }

        [Fact]
        public void CapabilitiesFrom32Bytes()
        {
            byte[] data = new byte[32];
            // Offset 2 holds the LED type, offset 4 the LED count and offset 28 the major build
            // number.
            data[2] = (byte)DPB.DPB.LEDTypes.RGBW;
            data[4] = 10;
            data[8] = 0x01;
            data[28] = 2; data[29] = 7;
            var caps = new DPBCapabilities(data);
            Assert.Equal(DPB.DPB.LEDTypes.RGBW, caps.LedType);
            Assert.Equal(10, caps.NumberOfLeds);
            // 10 RGBW LEDs with four channels each give 40 channels.
            Assert.Equal(40, caps.ChannelCount);
            Assert.Equal(2, caps.BuildMajor);
            // GetAsBytes must give back the 32 input bytes unchanged, and a 31-byte block is
            // refused.
            Assert.Equal(data, caps.GetAsBytes());
            Assert.Throws<ArgumentOutOfRangeException>(() => new DPBCapabilities(new byte[31]));
        }

        [Fact]
        public void ColorManagementResultByVersion()
        {
            byte[] v1 = new byte[DPBColorManagementResult.RESULT_BYTE_LENGTH_V1];
            // Version 1 keeps the result at offset 0 and the CRC as little-endian bytes at offsets
            // 2 and 3, so 0x34, 0x12 read as 0x1234.
            v1[0] = 5; v1[2] = 0x34; v1[3] = 0x12;
            var r1 = DPBColorManagementResult.Create(v1);
            Assert.IsType<DPBColorManagementResultV1>(r1);
            Assert.Equal(5, r1.Result);
            Assert.Equal(0x1234, r1.CRC);

            byte[] v2 = new byte[DPBColorManagementResult.RESULT_BYTE_LENGTH_V1 + 4];
            // The byte at offset 1 selects the version. In version 2 the result moves to offset 2,
            // and offset 26 holds the not-reached count.
            v2[1] = 0x02; v2[2] = 7; v2[26] = 9;
            var r2 = Assert.IsType<DPBColorManagementResultV2>(DPBColorManagementResult.Create(v2));
            Assert.Equal(7, r2.Result);
            Assert.Equal(9, r2.ColorTargetNotReachedCount);

            byte[] v3 = new byte[28];
            v3[1] = 0x03;
            // With version byte 3, Create must return null.
            Assert.Null(DPBColorManagementResult.Create(v3));
        }

        [Fact]
        public void PackedFrameParsesAndBrokenCrcIsRefused()
        {
            var cmd = new DPBCommand(DPBCommand.OpCodes.SetColorManagement);
            byte[] payload = { 1, 2, 3, 4 };
            byte[] frame = DPB.DPB.Pack(cmd, 3, payload);
            var packet = new DPBPacket(frame);
            Assert.Equal(DPBErrors.None, packet.Error);
            Assert.Equal(3, packet.TTL);
            Assert.Equal(DPBCommand.OpCodes.SetColorManagement, packet.Command.OpCode);
            Assert.Equal(frame.Length, packet.FrameSize);

            // Inverting one byte of the frame must make the packet report a CRC error rather than
            // parse.
            frame[17] ^= 0xFF;
            Assert.Equal(DPBErrors.CRC, new DPBPacket(frame).Error);
        }

        [Fact]
        public void ComParameterRoundTrip()
        {
            var p = new DPBComParameter(S3Ports.OutPort, S3Baudrate.Rate1M, 500) { LedOutputDelay = 120 };
            byte[] bytes = p.GetStructBytes();
            var back = new DPBComParameter(bytes, 0, bytes.Length);
            // Serialising must write version 3 and keep the delay, timeout and baud rate.
            Assert.Equal(3, back.Version);
            Assert.Equal(120, back.LedOutputDelay);
            Assert.Equal(500, back.Timeout);
            Assert.Equal(S3Baudrate.Rate1M, back.Baudrate);
        }
    }
}
