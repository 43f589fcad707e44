using System;
using System.Collections.Generic;
using System.Text;

namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// Node and port parameter values on the wire. The top nibble of a parameter ID gives the
    /// value's type (<see cref="ParameterTypes"/>); numbers are little-endian.
    /// A parameter entry is its ID (2 bytes), the value's length (2 bytes, 0 when asking for a
    /// value) and the value. Requests and replies carry a 2-byte entry count first.
    /// </summary>
    internal static class ParameterValue
    {
        /// <summary>The value as its type boxes it: byte, ushort, uint, float, byte[16], string, NodeFirmwareVersion.</summary>
        internal static object FromBytes(ushort id, byte[] data, int pos, int length)
        {
            switch ((ParameterTypes)(id & 0xF000))
            {
                case ParameterTypes.Uint8: return data[pos];
                case ParameterTypes.Uint16: return BitConverter.ToUInt16(data, pos);
                case ParameterTypes.Uint32: return BitConverter.ToUInt32(data, pos);
                case ParameterTypes.ADC: return (float)BitConverter.ToUInt16(data, pos);
                case ParameterTypes.UUID:
                    byte[] uuid = new byte[16];
                    Array.Copy(data, pos, uuid, 0, Math.Min(16, length));
                    return uuid;
                case ParameterTypes.String: return Encoding.ASCII.GetString(data, pos, length).TrimEnd('\0');
                case ParameterTypes.Version: return new NodeFirmwareVersion(data[pos], data[pos + 1], data[pos + 2]);
                default:
                    byte[] raw = new byte[length];
                    Array.Copy(data, pos, raw, 0, length);
                    return raw;
            }
        }

        internal static byte[] ToBytes(ushort id, object value)
        {
            if (value == null) return new byte[0];
            switch ((ParameterTypes)(id & 0xF000))
            {
                case ParameterTypes.Uint8: return new[] { Convert.ToByte(value) };
                case ParameterTypes.Uint16: return BitConverter.GetBytes(Convert.ToUInt16(value));
                case ParameterTypes.Uint32: return BitConverter.GetBytes(Convert.ToUInt32(value));
                case ParameterTypes.ADC: return BitConverter.GetBytes((ushort)Math.Round(Convert.ToSingle(value)));
                case ParameterTypes.String: return Encoding.ASCII.GetBytes((string)value);
                case ParameterTypes.Version:
                    NodeFirmwareVersion v = (NodeFirmwareVersion)value;
                    return new[] { v.Major, v.Minor, v.Revision };
                default: return (byte[])value;
            }
        }

        /// <summary>
        /// Reads the entries of a request or reply (count first); each has prefixLength bytes
        /// before its ID, handed to create with the offset of the entry.
        /// </summary>
        internal static List<T> ReadEntries<T>(byte[] data, int prefixLength, Func<int, ushort, object, T> create)
        {
            List<T> list = new List<T>();
            if (data == null || data.Length < 2) return list;
            int count = BitConverter.ToUInt16(data, 0);
            for (int i = 0, pos = 2; i < count && pos + prefixLength + 4 <= data.Length; i++)
            {
                ushort id = BitConverter.ToUInt16(data, pos + prefixLength);
                int length = BitConverter.ToUInt16(data, pos + prefixLength + 2);
                object value = length > 0 ? FromBytes(id, data, pos + prefixLength + 4, length) : null;
                list.Add(create(pos, id, value));
                pos += prefixLength + 4 + length;
            }
            return list;
        }

        /// <summary>Writes the ID, the value's length and the value.</summary>
        internal static byte[] Entry(ushort id, object value, int prefixLength)
        {
            byte[] bytes = ToBytes(id, value);
            byte[] entry = new byte[prefixLength + 4 + bytes.Length];
            BitConverter.GetBytes(id).CopyTo(entry, prefixLength);
            BitConverter.GetBytes((ushort)bytes.Length).CopyTo(entry, prefixLength + 2);
            bytes.CopyTo(entry, prefixLength + 4);
            return entry;
        }
    }
}
