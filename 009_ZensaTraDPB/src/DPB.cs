using System;

namespace ZensaTra.DPB
{
	/// <summary>
	/// Provides constants and helper methods for DPB communication
	/// </summary>
	public static class DPB
	{
		/// <summary>
		/// Baudrate to be used for communication
		/// </summary>
		public enum DPBBaudrates : ushort
		{
			/// <summary>
			/// Members take the values 0 to 9 in the same order as S3Baudrate, so the number sent
			/// to a device is the position in this list.
			/// </summary>
			Baud250k, Baud500k, Baud1M, Baud1M5, Baud2M, Baud2M5, Baud3M, Baud3M5, Baud4M, Baud6M
		}

		/// <summary>
		/// LED Type defined per RAW Pixel
		/// </summary>
		public enum LEDTypes : int
		{
			// only specify number of raw bytes required and do NOT change these!
			Monochrome = 1, RGB = 3, RGBW = 4, RGBWW = 5 
		}

		internal const byte DPB_HEADER_STARTCODE = 0x91;
		internal const byte DPB_HEADER_MANUFACTURERID1 = 0x45;
		internal const byte DPB_HEADER_MANUFACTURERID2 = 0x4C;
		internal const byte DPB_HEADER_PROTOCOLID = 0x01;
		internal const ushort DPB_HEADER_PROTOCOLVERSION = 0x0001;
		
		/// <summary>
		/// Size of the DPB Header in byte
		/// </summary>
		public const byte DPB_HEADER_HEADERSIZE = 16;

		/// <summary>
		/// Size of the DPB Footer in byte
		/// </summary>
		public const byte DPB_FOOTER_SIZE = 2;

		/// <summary>
		/// Size of the DPB Frame Structure
		/// </summary>
		public const byte DPB_STRUCTURE_SIZE = DPB_HEADER_HEADERSIZE + DPB_FOOTER_SIZE;

		/// <summary>
		/// TTL used for messages which should spread over all members of the DPB network
		/// </summary>
		public const byte TTL_ALL = 255;

		internal const int DPB_MINIMUM_BUFFER_SIZE = 64;

		/// <summary>
		/// Minimum size of an LED Data packet
		/// </summary>
		public const int DPB_MINIMUM_BUFFER_DATA_SIZE = 46;

		/// <summary>
		/// Get the baudrate from the DPBBaudrates specification 
		/// </summary>
		/// <param name="baudNr">Baudrate</param>
		/// <returns>Baudrate in Hz</returns>
		public static int GetBaudrateFromBaudrateNumber(int baudNr)
		{
			// The value is cut to its low 16 bits before the enum cast, so 65536 is treated as 0
			// (Baud250k).
			return GetBaudrateFromBaudrateNumber((DPBBaudrates)(ushort)baudNr);
		}

		/// <summary>
		/// Get the baudrate from the DPBBaudrates specification
		/// </summary>
		/// <param name="baud">Baudrate</param>
		/// <returns>Baudrate in Hz</returns>
		public static int GetBaudrateFromBaudrateNumber(DPBBaudrates baud)
		{
			switch (baud)
			{
				case DPBBaudrates.Baud250k: return 250000;
				case DPBBaudrates.Baud500k: return 500000;
				case DPBBaudrates.Baud1M: return 1000000;
				case DPBBaudrates.Baud1M5: return 1500000;
				case DPBBaudrates.Baud2M: return 2000000;
				case DPBBaudrates.Baud2M5: return 2500000;
				case DPBBaudrates.Baud3M: return 3000000;
				case DPBBaudrates.Baud3M5: return 3500000;
				case DPBBaudrates.Baud4M: return 4000000;
				case DPBBaudrates.Baud6M: return 6000000;
			}
			// Any value outside the defined members ends up here and is treated as 250 kBaud.
			return 250000;
		}

		/// <summary>
		/// Create a single DPB Packet with the given Command, TTL and Payload data
		/// </summary>
		/// <param name="cmd">DPB command of the packet</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <param name="data">payload</param>
		/// <returns>DPB packet</returns>
		/// <remarks>This method creates a single (non fragmented) DPB Packet with the valid header and footer.</remarks>
		public static byte[] Pack(DPBCommand cmd, byte ttl, byte[] data)
		{
			return Pack(cmd,ttl,data,0,data.Length);
		}

		/// <summary>
		/// Create a single DPB Packet with the given Command, TTL and Payload data
		/// </summary>
		/// <param name="cmd">DPB command of the packet</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <param name="data">payload</param>
		/// <param name="start">start of the payload relevant for this packet</param>
		/// <param name="length">length of the payload</param>
		/// <returns>DPB packet</returns>
		/// <remarks>
		/// This method creates a single (non fragmented) DPB Packet with the valid header and footer.
		/// the Start and Length parameters control the offset within the payload buffer of the data
		/// and how many of the bytes will be used.
		/// </remarks>
		public static byte[] Pack(DPBCommand cmd, byte ttl, byte[] data,int start,int length)
		{
			// The whole frame size must fit the ushort field at offset 8, so the payload can be at
			// most 65535 - 18 = 65517 bytes.
			if (length > ushort.MaxValue - DPB_STRUCTURE_SIZE) throw new ArgumentOutOfRangeException("too much data");
			ushort psize = 0;
			// Header plus payload plus CRC footer, for example 16 + 46 + 2 = 64 bytes.
			psize = (ushort) (DPB_HEADER_HEADERSIZE + length + DPB_FOOTER_SIZE);
			byte[] result = new byte[psize];
			InsertHeader(result,psize,cmd,ttl);
			// The payload always starts right after the 16 byte header.
			Array.Copy(data,start,result,16,length);
			InsertCRC(result);
			return result;
		}

		/// <summary>
		/// Create multiple DPB Packets with the given Command, TTL and Payload data
		/// </summary>
		/// <param name="cmd">DPB command of the packets</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <param name="data">payload</param>
		/// <param name="start">start of the payload relevant for this packet</param>
		/// <param name="length">length of the payload</param>
		/// <param name="fragmentSize">maximum size of the fragment-capable DPB Device</param>
		/// <returns>DPB packet</returns>
		/// <remarks>
		/// This method creates multiple (fragmented) DPB Packets each with the valid header and footer.
		/// the Start and Length parameters control the offset within the payload buffer of the data
		/// and how many of the bytes will be used.
		/// </remarks>
		public static byte[][] PackFragmented(DPBCommand cmd, byte ttl, byte[] data, int start,int length, ushort fragmentSize)
		{			
			// Each fragment carries at most fragmentSize - 18 payload bytes. For example, 1000
			// bytes with fragmentSize 256 gives 238 per fragment, ceil(4.2) = 5 fragments, and the
			// last holds 48. A length of 0 gives an empty array.
			ushort fragcount = (ushort) Math.Ceiling((double)length / (double) (fragmentSize - DPB_STRUCTURE_SIZE));
			byte[][] result = new byte[fragcount][];
			int pos = start;
			int datalength = 0;
			for (ushort i = 0; i < fragcount; i++)
			{
				// This is the number of payload bytes not yet placed; every fragment but the last
				// is filled to the maximum.
				if (length - (pos - start) > fragmentSize - DPB_STRUCTURE_SIZE)
					datalength = fragmentSize - DPB_STRUCTURE_SIZE;
				else
					datalength = length - (pos - start);
				result[i] = new byte[datalength+DPB_STRUCTURE_SIZE];
				// Every fragment header carries the total count and its own zero based index, so a
				// receiver can reassemble them in order.
				InsertHeader(result[i],(ushort) result[i].Length,cmd,ttl,i,fragcount);
				Array.Copy(data,pos,result[i],16,datalength);
				InsertCRC(result[i]);				
				pos += datalength;
			}
			return result;
		}


		/// <summary>
		/// Create a single DPB Package with only the header but no payload
		/// </summary>
		/// <param name="cmd">DPB command of the packet</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <returns>DPB packet</returns>
		public static byte[] Pack(DPBCommand cmd, byte ttl)
		{
			ushort psize = 0;
			psize = DPB_STRUCTURE_SIZE;
			byte[] result = new byte[psize];
			InsertHeader(result,psize,cmd,ttl);
			InsertCRC(result);
			return result;
		}

		/// <summary>
		/// Create a single DPB Package with only the header with the given OpCode and the Reply bit set 
		/// </summary>
		/// <param name="opCode">DPB command OpCode</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <returns>DPB packet</returns>
		public static byte[] PackReply(DPBCommand.OpCodes opCode, byte ttl)
		{
			ushort psize = 0;
			psize = DPB_STRUCTURE_SIZE;
			byte[] result = new byte[psize];
			InsertHeader(result,psize,new DPBCommand(DPBCommand.CommandTypes.Reply,opCode),ttl);
			InsertCRC(result);
			return result;
		}

		/// <summary>
		/// Create a single DPB Package with only the header with the given OpCode and the Reply bit set
		/// and a payload
		/// </summary>
		/// <param name="opCode">DPB command OpCode</param>
		/// <param name="ttl">TTL of the packet</param>
		/// <param name="data">payload data</param>
		/// <param name="start">start of the payload relevant for this packet</param>
		/// <param name="length">length of the payload</param>
		/// <returns>DPB packet</returns>
		/// <remarks>
		/// This method creates a single (non fragmented) DPB Reply Packet with the valid header and footer.
		/// the Start and Length parameters control the offset within the payload buffer of the data
		/// and how many of the bytes will be used. 
		/// </remarks>
		public static byte[] PackReply(DPBCommand.OpCodes opCode, byte ttl,byte[] data,int start,int length)
		{
			if (length > ushort.MaxValue - DPB_STRUCTURE_SIZE) throw new ArgumentOutOfRangeException("too much data");
			ushort psize = 0;
			psize = (ushort) (DPB_HEADER_HEADERSIZE + length + DPB_FOOTER_SIZE);
			byte[] result = new byte[psize];
			InsertHeader(result,psize,new DPBCommand(DPBCommand.CommandTypes.Reply,opCode),ttl);
			Array.Copy(data,start,result,16,length);
			InsertCRC(result);
			return result;
		}

		/// <summary>
		/// Get the data size required for the ColorRAW_Write_Data DPB command given the number of LEDs to send and their type
		/// </summary>
		/// <param name="ledCount">Number of LEDs</param>
		/// <param name="ledType">LED Type (see also <see cref="LEDTypes"/>)</param>
		/// <returns>payload data size for this DPB Command</returns>
		public static int SliceDataSize(int ledCount, LEDTypes ledType)
		{
			// Payloads are padded up to 46 bytes, so 10 RGB LEDs (30 bytes) still give 46, and 46
			// + 18 = 64 matches DPB_MINIMUM_BUFFER_SIZE.
			int result = ledCount * (int) ledType;
			if (result < DPB_MINIMUM_BUFFER_DATA_SIZE)
			{
				return DPB_MINIMUM_BUFFER_DATA_SIZE;
			}
			else
				return result;
		}

		private static void InsertHeader(byte[] package,ushort FrameSize, DPBCommand cmd, byte ttl)
		{
			// An unfragmented packet is written as fragment 0 of 1.
			InsertHeader(package,FrameSize,cmd,ttl,0,1);
		}

		/// <summary>
		/// The package must already be at least 16 bytes long. All ushort fields are written little
		/// endian at fixed offsets 4, 8, 10, 12 and 14.
		/// </summary>
		private static void InsertHeader(byte[] package, ushort FrameSize,DPBCommand cmd, byte ttl,ushort fragmentNr,ushort fragmentCount)
		{
			// insert header magic
			package[0] = DPB_HEADER_STARTCODE;
			package[1] = DPB_HEADER_MANUFACTURERID1;
			package[2] = DPB_HEADER_MANUFACTURERID2;
			package[3] = DPB_HEADER_PROTOCOLID;
			// insert protocol version
			DPBHelper.InsertUShort(package,4,DPB_HEADER_PROTOCOLVERSION);
			// insert header size
			package[6] = DPB_HEADER_HEADERSIZE;
			// insert ttl
			package[7] = ttl;
			// insert framesize
			DPBHelper.InsertUShort(package,8,FrameSize);
			// insert command
			DPBHelper.InsertUShort(package,10,(ushort)cmd);
			// insert fragment count
			DPBHelper.InsertUShort(package,12,fragmentCount);
			// insert fragment nr
			DPBHelper.InsertUShort(package,14,fragmentNr);
		}

		private static void InsertCRC(byte[] package)
		{
			// The CRC starts at 0xFFFF and covers bytes 0 to 6 and then 8 up to the footer,
			// skipping the TTL at byte 7. The TTL can therefore change without making the CRC
			// invalid. For an 18 byte packet this covers bytes 0 to 6 and 8 to 15.
			ushort crc = DPBCRC.CRCUpdate(0xffff,package,0,7);
			// The count Length - 10 is the byte count from offset 8 up to the two footer bytes,
			// which get the CRC low byte first.
			crc = DPBCRC.CRCUpdate(crc,package,8,package.Length-10);
			package[package.Length-2] = (byte)(crc & 0xff);
			package[package.Length-1] = (byte)((crc >> 8) & 0xff);
		}
	}
}
