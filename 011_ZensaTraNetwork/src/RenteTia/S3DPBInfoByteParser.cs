/*
 * Looks up values in an info block made of back-to-back entries, each a little-endian 16-bit ID, a
 * one-byte length and that many value bytes. Each lookup walks the entries from the start,
 * stepping length + 3 bytes at a time, and returns null when no suitable entry exists. The top
 * four bits of an ID name the value's type, which GetInfoAsDouble uses to decode numbers.
 */
using System;
using System.Text;

namespace ZensaTra.Network.RenteTia
{
	/// <summary>
	/// reads info bytes into a proper format
	/// </summary>
	public static class S3DPBInfoByteParser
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
		/// Each ID is its type base plus an index, so masking with INFO_DATA_TYPE_MASK recovers the
		/// type: CPUTemperature is 0x4001, which masks to ADC (0x4000).
		/// </summary>
		public enum InfoIDs : ushort
		{
			StatReceivedPackets = (ushort)InfoDataTypes.Uint32 + 0,
			StatForwarededPackets = (ushort)InfoDataTypes.Uint32 + 1,
			RXError = (ushort)InfoDataTypes.Uint32 + 2,
			CRCError = (ushort)InfoDataTypes.Uint32 + 3,
			InputUnsupportedState = (ushort)InfoDataTypes.Uint32 + 4,
			TimerUnsupportedState = (ushort)InfoDataTypes.Uint32 + 5,
			BadCommResets = (ushort)InfoDataTypes.Uint32 + 6,
			VMains = (ushort)InfoDataTypes.ADC + 0,
			CPUTemperature = (ushort)InfoDataTypes.ADC + 1,
			UUIDDevice = (ushort)InfoDataTypes.UUID + 0,
			UUIDS3Lib = (ushort)InfoDataTypes.UUID + 1,
			ProductString = (ushort)InfoDataTypes.String + 0,
			BuildDateString = (ushort)InfoDataTypes.String + 1,
		}
		private const ushort INFO_DATA_TYPE_MASK = 0xF000;

		public static string GetInfoAsString (byte[] info, InfoIDs field)
		{
			return GetInfoAsString(info, (ushort)field);
		}
		public static string GetInfoAsString(byte[] info, ushort field)
		{
			int pos = 0;

			// The loop checks only that the three header bytes are in range. The first matching
			// entry with a nonzero length is decoded as ASCII, and a zero-length match is stepped
			// over.
			while ((pos + 2) < info.Length) {
				ushort packetInfoType = (ushort)(info [pos + 0] + (info [pos + 1] << 8));
				byte length = info [pos + 2];
				if (packetInfoType == field && length > 0) {
					return Encoding.ASCII.GetString (info, pos + 3, length);
				} else {
					pos += (length + 3);
				}
			}
			return null;
		}
		public static uint? GetInfoAsUint32 (byte[] info, ushort field)
		{
			int pos = GetFieldPos (info, field, 4);
			if (pos < 0) {
				return null;
			}
			return GetUInt (info, pos + 3);
		}
		public static double? GetInfoAsDouble(byte[] info, ushort field)
		{
			int pos = 0;
			while ((pos + 2) < info.Length) {
				if (GetUShort (info, pos) == field) {
					break;
				}
				pos += info [pos + 2] + 3;
			}
			double? result = null;
			if ((pos + 2) < info.Length) {
				// The type comes from the requested ID, not from the stored entry. The stored
				// length must equal that type's size or the result stays null, and UUID and String
				// IDs give null.
				int datatype = field & INFO_DATA_TYPE_MASK;
				byte dataLength = info [pos + 2];
				switch (datatype)
				{

				case (int)InfoDataTypes.Uint8:
					if (dataLength == 1) {
						result = info [pos + 3];
					}
					break;
				case (int)InfoDataTypes.Uint16:
					if (dataLength == 2) {
						result = GetUShort (info, pos + 3);
					}
					break;
				case (int)InfoDataTypes.Uint32:
					if (dataLength == 4) {
						result = GetUInt (info, pos + 3);
					}
					break;


				// ADC values hold an integer part in the upper ushort and a fraction in the lower
				// one: value bytes 00 80 0C 00 give 12 + 32768/65535, about 12.5.
				case (int)InfoDataTypes.ADC:
					if (dataLength == 4) {
						result = GetUShort (info, pos + 5);
						result = result + GetUShort (info, pos + 3) / 65535.0;
					}
					break;
				}
			}
			return result;
		}
		#region private helper functions

		private static int GetFieldPos(byte[] info, ushort fieldID, int expectedLength = -1)
		{
			int pos = 0;

			while ((pos + 2) < info.Length) {
				ushort packetInfoType = (ushort)(info [pos + 0] + (info [pos + 1] << 8));
				byte length = info [pos + 2];
				// A match needs expectedLength to be positive and equal to the stored length. With
				// the default of -1, no entry matches and -1 is returned.
				if (packetInfoType == fieldID && length > 0
					&& expectedLength > 0 && length == expectedLength) {
					return pos;
				} else {
					pos += (length + 3);
				}
			}
			return -1;
		}
		private static ushort GetUShort(byte[] data, int pos)
		{
			return (ushort) (data [pos] + (ushort)(data [pos + 1] << 8));
		}
		private static uint GetUInt(byte[] data, int pos)
		{
			return (uint)(data [pos]
			              + ((uint)data [pos + 1] << 8)
			              + ((uint)data [pos + 2] << 16)
			              + ((uint)data [pos + 3] << 24));
		}
		#endregion
	}

}
