namespace ZensaTra.DPB
{
	/// <summary>
	/// DPB related helper methods 
	/// </summary>
	internal static class DPBHelper
	{
		/// <summary>
		/// insert an ushort value into a byte array (little endian)
		/// </summary>
		/// <param name="data">byte array</param>
		/// <param name="pos">position where ushort has to go</param>
		/// <param name="val">ushort value</param>
		internal static void InsertUShort(byte[] data,int pos,ushort val)
		{
			// The low byte goes first. For example, 0x1234 is stored as 0x34 and then 0x12.
			data[pos] = (byte)(val & 0xff);
			data[pos+1] = (byte)((val & 0xff00) >> 8);
		}

		/// <summary>
		/// convert a ushort value from bytes (little endian)
		/// </summary>
		/// <param name="lowByte">lower byte</param>
		/// <param name="highByte">high byte</param>
		/// <returns>ushort</returns>
		internal static ushort GetUShort(byte lowByte,byte highByte)
		{
			// For example, low 0x34 and high 0x12 give 0x1234.
			return (ushort) (highByte << 8 | lowByte);
		}

		/// <summary>
		/// convert a short value from bytes (little endian)
		/// </summary>
		/// <param name="lowByte">lower byte</param>
		/// <param name="highByte">high byte</param>
		/// <returns>short</returns>
		internal static short GetShort(byte lowByte,byte highByte)
		{
			// A set high bit gives a negative value, so 0xFF, 0xFF gives -1.
			return (short) (highByte << 8 | lowByte);
		}

		/// <summary>
		/// convert an uint value from bytes (little endian)
		/// </summary>
		/// <param name="b1">byte 1 (lowest)</param>
		/// <param name="b2">byte 2</param>
		/// <param name="b3">byte 3</param>
		/// <param name="b4">byte 4 (highest)</param>
		/// <returns>uint</returns>
		internal static uint GetUint(byte b1, byte b2, byte b3, byte b4)
		{
			// The shift into bit 31 can make the int negative; the uint cast keeps the bit
			// pattern, so 0xFF in b4 gives 0xFF000000.
			return (uint) (b1 | b2 << 8 | b3 << 16 | b4 << 24);
		}

	}
}
