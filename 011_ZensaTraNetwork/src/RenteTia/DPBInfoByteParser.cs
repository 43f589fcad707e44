/*
 * Reads values out of a flat byte buffer of tagged records. Each record is a little-endian 16-bit
 * id, a one-byte data length and that many data bytes, and the next record starts right after the
 * data. Every public getter walks the records from offset 0, stepping by 3 plus the length byte,
 * and stops once fewer than three bytes remain for a header. Strings come back as ASCII text and
 * 32-bit counters as little-endian integers. Numeric values come back as doubles, decoded by the
 * type held in the top four bits of the requested id. Each getter returns null when no suitable
 * record is found.
 */
using System;
using System.Text;

namespace ZensaTra.Network.RenteTia
{
    public static class DPBInfoByteParser
    {
        private enum InfoDataTypes : ushort
        {
            Uint8 = 0x1000,
            Uint16 = 0x2000,
            Uint32 = 0x3000,
            ADC = 0x4000,
            UUID = 0x5000,
            String = 0x6000
        }
        /// <summary>
        /// Keeps the top four bits of a field id, which select its InfoDataTypes entry; e.g. 0x4001
        /// &amp; 0xF000 = 0x4000, ADC.
        /// </summary>
        private const ushort INFO_DATA_TYPE_MASK = 0xF000;


        public static string GetInfoAsString(byte[] info, InfoIDs field)
        {
            return GetInfoAsString(info, (ushort)field);
        }
        /// <summary>
        /// Returns the first record that has this id and a non-zero length; an empty record with
        /// the same id is skipped and the scan goes on.
        /// </summary>
        public static string GetInfoAsString(byte[] info, ushort field)
        {
            for (int i = 0; i + 2 < info.Length;)
            {
                ushort id = (ushort) (info[i] + (info[i + 1] << 8));
                byte dataLength = info[i + 2];

                if (id == field && dataLength > 0)
                {
                    string s = Encoding.ASCII.GetString(info, i + 3, dataLength);
                    return s;
                }

                i += 3 + dataLength;
            }
            return null;
        }


        public static uint? GetInfoAsUint32(byte[] info, ushort field)
        {
            // Only a record of exactly four data bytes counts, so a same-id record of another
            // length is passed over; the value starts after the three header bytes.
            int pos = GetFieldPos(info, field, 4);

            if (pos < 0)
                return null;

            return GetUInt(info, pos + 3);
        }

        public static double? GetInfoAsDouble(byte[] info, ushort field)
        {
            int field_pos = 0;
            // Stops at the first record whose id matches, whatever its length; if that length
            // doesn't suit the type, the result is null and later records are not tried.
            while (field_pos + 2 < info.Length && GetUShort(info, field_pos) != field)
            {
                field_pos += info[field_pos + 2] + 3;
            }

            double? dRet = null;
            if(field_pos + 2 < info.Length) // field adress does not exceed length with data subframe
            {
                InfoDataTypes datatype = (InfoDataTypes)(field & INFO_DATA_TYPE_MASK);
                byte field_data_len = info[field_pos + 2];

                switch (datatype)
                {
                    case InfoDataTypes.Uint8:
                        if (field_data_len == 1)
                        {
                            dRet = info[field_pos + 3];
                        }
                        break;

                    case InfoDataTypes.Uint16:
                        if (field_data_len == 2)
                        {
                            dRet = GetUShort(info, field_pos + 3);
                        }
                        break;

                    case InfoDataTypes.Uint32:
                        if (field_data_len == 4)
                        {
                            dRet = GetUInt(info, field_pos + 3);
                        }
                        break;
                    case InfoDataTypes.ADC:
                        { // data length is expected to be 4 bytes
                            if (field_data_len == 4)
                            {
                                // High word at offset 5 is the integer part, low word at offset 3
                                // the fraction; e.g. bytes 00 80 0C 00 give 12 + 32768/65535 ≈
                                // 12.5.
                                dRet = GetUShort(info, field_pos + 5);
                                dRet += GetUShort(info, field_pos + 3) / 65535.0;
                            }
                        }
                        break;
                    default:
                        // this case should not occur
                        break;
                }
            }
            return dRet;
        }

        /// <summary>
        /// Returns the offset of the first matching record's header, or -1. Only a positive
        /// expectedLength can match, so a call with the default -1 yields -1.
        /// </summary>
        private static int GetFieldPos(byte[] info, ushort fieldID, int expectedLength = -1)
        {
            for (int pos = 0; pos + 2 < info.Length;)
            {
                ushort id = (ushort)(info[pos] + (info[pos + 1] << 8));
                byte dataLength = info[pos + 2];

                if (id == fieldID && dataLength > 0 && expectedLength > 0 && dataLength == expectedLength)
                    return pos;

                pos += 3 + dataLength;
            }
            return -1;
        }

        private static ushort GetUShort(byte[] data, int pos)
        {
            ushort r = data[pos];
            r += (ushort)(data[pos + 1] << 8);
            return r;
        }

        private static uint GetUInt(byte[] data, int pos)
        {
            // Shifting a top byte of 0x80 or more into bit 24 makes the int negative; the final
            // cast keeps the bit pattern, e.g. 01 00 00 80 gives 0x80000001.
            int r = data[pos];
            r += data[pos + 1] << 8;
            r += data[pos + 2] << 16;
            r += data[pos + 3] << 24;
            return (uint)r;
        }


        /// <summary>
        /// The top nibble of each value names its InfoDataTypes entry, so GetInfoAsDouble decodes
        /// VMains (0x4000) as ADC and the 0x30xx statistics as Uint32.
        /// </summary>
        public enum InfoIDs : ushort
        {
            StatReceivedPackets = 0x3000,
            StatForwarededPackets = 0x3001,
            RXError = 0x3002,
            CRCError = 0x3003,
            InputUnsupportedState = 0x3004,
            TimerUnsupportedState = 0x3005,
            BadCommResets = 0x3006,
            VMains = 0x4000,
            CPUTemperature = 0x4001,
            UUIDDevice = 0x5000,
            UUIDS3Lib = 0x5001,
            ProductString = 0x6000,
            BuildDateString = 0x6001
        }
    }
}
