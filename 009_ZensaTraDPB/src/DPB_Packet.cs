using System;
using System.Text;

namespace ZensaTra.DPB
{
	/// <summary>
	/// Class representing a single DPB Packet
	/// </summary>
	public class DPBPacket
	{
		private byte _ttl;
		private ushort _fragmentCount, _fragmentIndex;
		private ushort _frameSize;
		private DPBCommand _command;
		private byte[] _packet;
		private DPBErrors _error = DPBErrors.None;

		/// <summary>
		/// Get the Time To Live (TTL) of the package
		/// </summary>
		public byte TTL { get { return _ttl; } }

		/// <summary>
		/// Size of the package
		/// </summary>
		public ushort FrameSize { get { return _frameSize; } }

		/// <summary>
		/// command of the package
		/// </summary>
		public DPBCommand Command { get { return _command; } }

		/// <summary>
		/// The RAW command value as a ushort
		/// </summary>
		public ushort CommandRAW { get { return (ushort) _command; } }

		/// <summary>
		/// Checks if the DPBPacket contains a reply type
		/// </summary>
		public bool IsReplyKind { get { return (ushort)_command.CommandType != 0; } }

		/// <summary>
		/// Checks if the DPBPacket contains a reply 
		/// </summary>
		public bool IsReply { get { return _command.CommandType == DPBCommand.CommandTypes.Reply; } }

		/// <summary>
		/// Checks if the DPBPacket contains an acknowledge
		/// </summary>
		public bool IsAcknowledge { get { return !(_command.CommandType != DPBCommand.CommandTypes.Acknowledge); } }

		/// <summary>
		/// Checks if the DPBPacket contains a not acknowledge
		/// </summary>
		public bool IsNotAcknowledge { get { return !(_command.CommandType != DPBCommand.CommandTypes.NotAcknowledge); } }

		/// <summary>
		/// reports the total number of fragments for this package 
		/// </summary>
		public ushort FragmentCount { get { return _fragmentCount; } }

		/// <summary>
		/// index of this fragment starting with 0
		/// </summary>
		public ushort FragmentIndex { get { return _fragmentIndex; } }

		/// <summary>
		/// Get the error status when decoding the data in DPBPackage
		/// </summary>
		public DPBErrors Error { get { return _error; } }

		/// <summary>
		/// Get the resulting packet from this DPBPackage object
		/// </summary>
		public byte[] PacketData { get { return _packet; } }

		/// <summary>
		/// Construct a new DPB Package from a buffer
		/// </summary>
		/// <param name="packet">buffer containing the package</param>
		public DPBPacket(byte[] packet)
		{
			// This keeps the caller's array itself, so later changes to it show up in PacketData.
			_packet = packet;
			// Checks run in order and only the first failure is recorded. On an early return
			// _command stays null, so Command, CommandRAW, the Is properties and ToString throw or
			// return null until the header checks have passed.
			if (packet.Length < DPB.DPB_STRUCTURE_SIZE) { _error = DPBErrors.LengthTooShortForHeader; return; }
			if (packet[0] != DPB.DPB_HEADER_STARTCODE) { _error = DPBErrors.StartCode; return; }
			if (packet[1] != DPB.DPB_HEADER_MANUFACTURERID1) { _error = DPBErrors.ManufacturerID1; return; }
			if (packet[2] != DPB.DPB_HEADER_MANUFACTURERID2) { _error = DPBErrors.ManufacturerID2; return; }
			if (packet[3] != DPB.DPB_HEADER_PROTOCOLID) { _error = DPBErrors.ProtocolID; return; }
			if (DPBHelper.GetUShort(packet[4],packet[5]) != DPB.DPB_HEADER_PROTOCOLVERSION) { _error = DPBErrors.ProtocolVersion; return; }
			if (packet[6] != DPB.DPB_HEADER_HEADERSIZE) { _error = DPBErrors.HeaderSize; return; }
			// extract stuff
			_ttl = packet[7];
			_frameSize = DPBHelper.GetUShort(packet[8],packet[9]);
			_command = (DPBCommand) DPBHelper.GetUShort(packet[10],packet[11]);
			_fragmentCount = (ushort) DPBHelper.GetUShort(packet[12],packet[13]);
			_fragmentIndex = (ushort) DPBHelper.GetUShort(packet[14],packet[15]);
			// The header fields are filled in before these two checks, so they can be read even
			// when Error is FrameSizeMismatch or CRC.
			if (_frameSize != packet.Length) { _error = DPBErrors.FrameSizeMismatch; return; }
			if (!DPBCRC.CRCValid(packet)) { _error = DPBErrors.CRC; return; }
		}
		
		/// <summary>
		/// Construct a new DPB Package from a buffer
		/// </summary>
		/// <param name="packet">buffer containing the package</param>
		/// <param name="length">number of relevant bytes in the buffer</param>
		public DPBPacket(byte[] packet, int length)
		{
			// Only the first length bytes are kept. Array.Copy throws if length exceeds the
			// buffer.
			_packet = new byte[length];
			Array.Copy(packet,_packet,length);
			if (length < DPB.DPB_STRUCTURE_SIZE) { _error = DPBErrors.LengthTooShortForHeader; return; }
			if (packet[0] != DPB.DPB_HEADER_STARTCODE) { _error = DPBErrors.StartCode; return; }
			if (packet[1] != DPB.DPB_HEADER_MANUFACTURERID1) { _error = DPBErrors.ManufacturerID1; return; }
			if (packet[2] != DPB.DPB_HEADER_MANUFACTURERID2) { _error = DPBErrors.ManufacturerID2; return; }
			if (packet[3] != DPB.DPB_HEADER_PROTOCOLID) { _error = DPBErrors.ProtocolID; return; }
			if (DPBHelper.GetUShort(packet[4],packet[5]) != DPB.DPB_HEADER_PROTOCOLVERSION) { _error = DPBErrors.ProtocolVersion; return; }
			if (packet[6] != DPB.DPB_HEADER_HEADERSIZE) { _error = DPBErrors.HeaderSize; return; }
			// extract stuff
			_ttl = packet[7];
			_frameSize = DPBHelper.GetUShort(packet[8],packet[9]);
			_command = (DPBCommand) DPBHelper.GetUShort(packet[10],packet[11]);
			_fragmentCount = (ushort) DPBHelper.GetUShort(packet[12],packet[13]);
			_fragmentIndex = (ushort) DPBHelper.GetUShort(packet[14],packet[15]);
			// The frame size is compared with length, not with the buffer's full size, so trailing
			// bytes beyond length are allowed.
			if (_frameSize != length) { _error = DPBErrors.FrameSizeMismatch; return; }
			if (!DPBCRC.CRCValid(packet,length)) { _error = DPBErrors.CRC; return; }
		}

		/// <summary>
		/// convert Package to a simple human readable string 
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(_command.ToString());
			sb.Append(" @");
			// TTL 255 (TTL_ALL) is shown as "All" instead of a number.
			if (TTL == DPB.TTL_ALL)
				sb.Append("All");
			else
				sb.Append(TTL);
			return sb.ToString();  
		}
	}

	/// <summary>
	/// various errors indicating the reason why a DPB Package could not be created from a buffer
	/// </summary>
	public enum DPBErrors
	{
		/// <summary>
		/// No error
		/// </summary>
		None,

		/// <summary>
		/// bytecount was lower than minimum to contain a DPB package
		/// </summary>
		LengthTooShortForHeader,
		/// <summary>
		/// wrong start code 
		/// </summary>
		StartCode,
		/// <summary>
		/// manufacturer code 1 wrong
		/// </summary>
		ManufacturerID1,
		/// <summary>
		/// manufacturer code 2 wrong
		/// </summary>
		ManufacturerID2,
		/// <summary>
		/// protocol id wrong
		/// </summary>
		ProtocolID,
		/// <summary>
		/// protocol version wrong
		/// </summary>
		ProtocolVersion,
		/// <summary>
		/// header size wrong
		/// </summary>
		HeaderSize,
		/// <summary>
		/// expected frame size did not match with frame data
		/// </summary>
		FrameSizeMismatch,
		/// <summary>
		/// crc checksum mismatch
		/// </summary>
		CRC
	}
}
