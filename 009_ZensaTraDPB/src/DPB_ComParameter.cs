using System;

namespace ZensaTra.DPB
{
	/// <summary>
	/// available serial ports
	/// </summary>
	[Flags]
	public enum S3Ports : byte
	{
		/// <summary>
		/// Flags can be combined, so 0x03 means both ports.
		/// </summary>
		InPort = 0x01, OutPort = 0x02
	}

	/// <summary>
	/// available baudrates
	/// </summary>
	public enum S3Baudrate : byte
	{
		/// <summary>
		/// The byte written to the device is the position in this list.
		/// </summary>
		Rate250k, Rate500k, Rate1M, Rate1M5, Rate2M, Rate2M5, Rate3M, Rate3M5, Rate4M, Rate6M
	}

	/// <summary>
	/// Class representing the DPB communication parameter
	/// </summary>
	public class DPBComParameter
	{
		/// <summary>
		/// The layout is version 2, reply buffer 2, port 1, baud 1, four timings 8, LED delay 2 and
		/// timeout 2, which adds up to 18 bytes.
		/// </summary>
		private const int COMPARAMETER_STRUCT_LENGTH = 18;
		private const ushort COMPARAMETER_VERSION = 3;
		private const ushort DEFAULT_REPLY_BUFFER_SIZE = 64;

		private const ushort DEFAULT_TxStart=200;
		private const ushort DEFAULT_TxToIdle = 3614;
		private const ushort DEFAULT_TxToRx = 100;
		private const ushort DEFAULT_RxToIdle = 3614; 

		/// <summary>
		/// Protocol version, should be 3
		/// </summary>
		public ushort Version { get; set; }

		/// <summary>
		/// Size of the reply buffer
		/// </summary>
		public ushort ReplyBufferSize { get; set; }

		/// <summary>
		/// Port configuration (OutPort,InPort)
		/// </summary>
		public S3Ports Port { get; set; }

		/// <summary>
		/// Baudrate
		/// </summary>
		public S3Baudrate Baudrate { get; set; }

		/// <summary>
		/// time in usec between update call and actual output 
		/// </summary>
		public ushort LedOutputDelay { get; set; }

		/// <summary>
		/// communication timeout
		/// </summary>
		public ushort Timeout { get; set; }

		#region S3-specific extra parameters
		
		/// <summary>
		/// S3: transmit start time
		/// </summary>
		public ushort TxStart { get; set; }

		/// <summary>
		/// S3: transmit to idle time
		/// </summary>
		public ushort TxToIdle { get; set; }

		/// <summary>
		/// S3: transmit to receive time
		/// </summary>
		public ushort TxToRx { get; set; }

		/// <summary>
		/// S3: timeout between two packages.
		/// </summary>
		public ushort RxToIdle { get; set; }
		#endregion
		/// <summary>
		/// Construct a new comm param instance from a structure included in a ComParameter DPB Package
		/// </summary>
		/// <param name="data">Package Buffer</param>
		/// <param name="offset">Start offset of the parameter in buffer</param>
		/// <param name="length">Length of the parameter block in buffer</param>
		public DPBComParameter(byte[] data,int offset,int length)
		{
			// The length must be exactly 18. The offset is not checked against the array, so a
			// short buffer throws IndexOutOfRangeException.
			if (length != COMPARAMETER_STRUCT_LENGTH) throw new ArgumentException("data");
			//step 1 extract version
			Version = DPBHelper.GetUShort(data[offset],data[offset+1]);
			//step 2 extract replybuffersize
			ReplyBufferSize = DPBHelper.GetUShort(data[offset+2],data[offset+3]);
			//step 3 get Port and Baudrate
			Port = (S3Ports) data[offset+4];
			// Port and baud bytes are cast without validation, so undefined values are kept as
			// they are.
			Baudrate = (S3Baudrate) data[offset+5];
			//step 4 get TxStart,TxToIdle,TxToRx,RxToIdle
			TxStart = DPBHelper.GetUShort(data[offset+6],data[offset+7]);
			TxToIdle = DPBHelper.GetUShort(data[offset+8],data[offset+9]);
			TxToRx = DPBHelper.GetUShort(data[offset+10],data[offset+11]);
			RxToIdle = DPBHelper.GetUShort(data[offset+12],data[offset+13]);
			//step 5 get LedOutputDelay
			LedOutputDelay = DPBHelper.GetUShort(data[offset+14],data[offset+15]);
			//step 6 get Timeout
			Timeout = DPBHelper.GetUShort(data[offset+16],data[offset+17]);
		}

		/// <summary>
		/// Create a new DPBComParameter
		/// </summary>
		/// <param name="port">Port (In/Out)</param>
		/// <param name="baud">Baudrate</param>
		/// <param name="timeout">timeout</param>
		public DPBComParameter(S3Ports port,S3Baudrate baud,ushort timeout)
		{
			// Version and LedOutputDelay are left at 0 here. GetStructBytes writes version 3 no
			// matter what.
			Port = port;
			Baudrate = baud;			
			Timeout = timeout;
			ReplyBufferSize = DEFAULT_REPLY_BUFFER_SIZE;
			TxStart = DEFAULT_TxStart;
			TxToIdle = DEFAULT_TxToIdle;
			TxToRx = DEFAULT_TxToRx;
			RxToIdle = DEFAULT_RxToIdle;
		}
		/// <summary>
		/// Get the ComParam encoded as an array of bytes
		/// </summary>
		/// <returns>bytes</returns>
		public byte[] GetStructBytes()
		{
			// Byte offsets here mirror those read by the byte array constructor.
			byte[] Result = new byte[COMPARAMETER_STRUCT_LENGTH];
			// insert Version
			DPBHelper.InsertUShort(Result,0,COMPARAMETER_VERSION);
			// insert ReplyBufferSize
			DPBHelper.InsertUShort(Result,2,ReplyBufferSize);
			// insert Port and Baudrate
			Result[4] = (byte)Port; Result[5] = (byte)Baudrate;
			// insert Tx/RxToIdle etc.
			DPBHelper.InsertUShort(Result,6,TxStart);
			DPBHelper.InsertUShort(Result,8,TxToIdle);
			DPBHelper.InsertUShort(Result,10,TxToRx);
			DPBHelper.InsertUShort(Result,12,RxToIdle);
			// insert LedOutputDelay (2 byte)
			DPBHelper.InsertUShort(Result,14,LedOutputDelay);
			// insert Timeout
			DPBHelper.InsertUShort(Result,16,Timeout);
			return Result;
		}

		private static byte GetHighByte(ushort val)
		{
			return (byte) (val >> 8);
		}
		private static byte GetLowByte(ushort val)
		{
			return (byte) (val & 0xff);
		}
		/// <summary>
		/// convert to a simple string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only the port and the baud rate are shown; the timings are left out.
			return string.Format("ComParam: Port={0}, Baudrate={1}",
				Port,Baudrate);
		}
	}
}
