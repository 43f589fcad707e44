using System;
using System.Text;

namespace ZensaTra.DPB
{
	/// <summary>
	/// class representing a single DPB command
	/// </summary>
	public class DPBCommand
	{
		/// <summary>
		/// command types
		/// </summary>
		public enum CommandTypes : ushort
		{
			/// <summary>
			/// Normal Command sent from master to device
			/// </summary>
			Normal = 0,
			/// <summary>
			/// Reply sent from device to master
			/// </summary>
			Reply=0x4000,
			/// <summary>
			/// Acknowledge Reply sent from device to master
			/// </summary>
			Acknowledge = 0x8000,
			/// <summary>
			/// NotAcknowledge sent from device to master
			/// </summary>
			NotAcknowledge=0xC000
		}

		/// <summary>
		/// available DPB command OpCodes
		/// </summary>
		public enum OpCodes : ushort
		{
			/// <summary>
			/// Opcodes must fit in the low 14 bits, because the top two bits of the raw value hold
			/// the command type.
			/// </summary>
			SetIntensity = 0,
			SetRaw = 0x0001,
			SetXYI = 0x0002,
			SetIntensity16 = 0x0003,
			SetIntensityNoLatch = 0x0008,
			SetIntensity16NoLatch = 0x0009,
			Latch = 0x000F,
			Ping = 0x0010,
			Reply = 0x0011,
			ReplyBufferFull = 0x1011,
			GetInfoXml = 0x0013,
			GetCapabilitiesBin = 0x0014,
			SetComParameter = 0x0015,
			ResetComParameter = 0x0016,
			GetComParameter = 0x0017,
			GetInfoBinary = 0x0018,
			EnterBootloader = 0x0020,
			IsApplication = 0x0021,
			EraseFlash = 0x0022,
			WriteFlash = 0x0023,
			ReadFlash = 0x0024,
			WriteEEPROM = 0x0025,
			ReadEEPROM = 0x0026,
			SetCalibrationIntensity = 0x0030,
			GetCalibrationIntensity = 0x0031,
			SetCalibrationMatrix = 0x0032,
			GetCalibrationMatrix = 0x0033,
			SetCalibrationPhotometric = 0x0034,
			GetCalibrationPhotometric = 0x0035,
			SetRawData = 0x0036,
			GetRawData = 0x0037,
			SetCalibrationDate = 0x0038,
			GetCalibrationDate = 0x0039,
			SetCalibrationMatrixUser = 0x003A,
			SetSerial = 0x0040,
			GetSerial = 0x0041,
			GetFwdVoltageRaw = 0x0050,
			GetStatistics = 0x0051,
			SetCalibrationMatrixTV = 0x0072,
			GetCalibrationMatrixTV = 0x0073,
			SetColorManagement = 0x0073,
			GetColorManagement = 0x0074,
			ResetColorManagement = 0x0075,
			SetGlobalBrightness = 0x0076,
			SetGlobalColors = 0x0077,
			EnterApplication = 0x0100,
			IsBootloader = 0x0101,
			EraseApplication = 0x0102,
			SetFailureRate = 0x201,
			ResetStats = 0x0210,
			ResetLongtimeStats = 0x211,
			/// <summary>
			/// Unknown OpCode
			/// </summary>
			Unknown = 0x3FFF
		}

		/// <summary>
		/// Mask to extract the OpCode from a RAW DPBCommand ushort
		/// </summary>
		public const ushort OPCODE_MASK          = 0x3FFF;
		/// <summary>
		/// Mask to extract the CommandType from a RAW DPBCommand ushort
		/// </summary>
		public const ushort COMMAND_TYPE_MASK    = 0xC000;

		/// <summary>
		/// get the OpCode of the command
		/// </summary>
		public OpCodes OpCode { get; private set; }

		/// <summary>
		/// Get the Command Type of the command
		/// </summary>
		public CommandTypes CommandType { get; private set; }

		/// <summary>
		/// Create a new command with a specific command type and command
		/// </summary>
		/// <param name="type">command type</param>
		/// <param name="opCode">OpCode</param>
		public DPBCommand(CommandTypes type, OpCodes opCode)
		{
			// No check is made that the type or opcode is a defined member.
			CommandType = type; OpCode = opCode;
		}

		/// <summary>
		/// Create a new command with a specific OpCode and a "Normal" command type 
		/// </summary>
		/// <param name="opCode">OpCode</param>
		public DPBCommand(OpCodes opCode):
			this(CommandTypes.Normal,opCode)
		{}

		/// <summary>
		/// Create a new command from a raw ushort value
		/// </summary>
		/// <param name="command">ushort command</param>
		public DPBCommand(ushort command)
		{
			// if value is not defined we set it to unknown
			if (Enum.IsDefined(typeof(OpCodes),(ushort)(command & OPCODE_MASK)))
				OpCode = (OpCodes)(ushort)(command & OPCODE_MASK);
			else
				OpCode = OpCodes.Unknown;
			// The top two bits can only give 0x0000, 0x4000, 0x8000 or 0xC000, and every one of
			// these is a defined CommandType.
			CommandType = (CommandTypes)(ushort) (command & COMMAND_TYPE_MASK);
		}

		/// <summary>
		/// Returns the raw ushort value of the command 
		/// </summary>
		/// <returns>command encoded as a ushort</returns>
		public ushort GetUShort()
		{
			// The raw value is the opcode ORed with the type. For example, Reply with Ping gives
			// 0x4000 | 0x0010 = 0x4010.
			ushort Result = (ushort)OpCode;
			Result |= (ushort)CommandType;
			return Result;
		}

		/// <summary>
		/// Retrieve the command as a string containing OpCode- and CommandType Name 
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// The Normal type is left out of the text, so the result reads like "Ping" or
			// "Reply-Ping".
			if ((ushort)CommandType != 0)
			{
				sb.Append(Enum.GetName(typeof(CommandTypes),CommandType));
				sb.Append("-");
			}
			sb.Append(Enum.GetName(typeof(OpCodes),OpCode));
			return sb.ToString(); ;
		}

		/// <summary>
		/// Implicitly convert a command object to a ushort value
		/// </summary>
		/// <param name="command">the command</param>
		/// <returns>raw value</returns>
		public static implicit operator ushort(DPBCommand command)
		{
			// A null command throws NullReferenceException here.
			return command.GetUShort();
		}

		/// <summary>
		/// Implicitly convert a ushort value from RAW data to a DPBCommand
		/// </summary>
		/// <param name="val">RAW data field from a DPB package</param>
		/// <returns>the resulting DPBCommand</returns>
		public static implicit operator DPBCommand(ushort val)
		{
			// Undefined opcode bits become Unknown, so converting back to ushort does not give the
			// original value.
			return new DPBCommand(val);
		}
	}
}
