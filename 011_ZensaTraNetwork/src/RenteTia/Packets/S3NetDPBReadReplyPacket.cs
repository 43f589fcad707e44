/*
 * Wraps the reply to an S3DPBRead, whose opcode combines S3DPBRead with ReplyFlag. Port, device,
 * DPB command, error code, fragment count and index, and a payload length fill the 24 bytes
 * starting at offset 24, and the payload follows from offset 48. Every accessor reads and writes
 * the shared _pktData buffer directly, so a received packet is decoded field by field only when
 * asked.
 */
using System;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia.Packets
{
	/// <summary>
	/// S3DPB packet reply wrapper.
	/// Contains S3DPB data to be send back to a client.
	/// </summary>
	public class S3NetDPBReadReplyPacket : S3NetPacket
	{
		const int HEADER_SIZE = 24;
		public uint Port {
			get {
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE);
			}
		}
		public uint Device {
			get {
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE + 4);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE + 4);
			}
		}
		public uint DPBCommand {
			get {
				return (ushort)ReadUintFromByteArray (this._pktData, HEADER_SIZE + 8);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE + 8);
			}
		}
		/// <summary>
		/// Raw values that are not members of ErrorCodes come back as ErrorCodes.Undefined;
		/// ErrorCodeRAW gives the stored number unchanged.
		/// </summary>
		public ErrorCodes ErrorCode {
			get {
				uint rawCode = ReadUintFromByteArray (this._pktData, HEADER_SIZE + 12);
				if (Enum.IsDefined (typeof(ErrorCodes), rawCode)) {
					return (ErrorCodes)rawCode;
				}
				return ErrorCodes.Undefined;
			}
			set {
				FillUintIntoByteArray ((uint)value, this._pktData, HEADER_SIZE + 12);
			}
		}
		public uint ErrorCodeRAW {
			get {
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE + 12);
			}
		}
		public ushort NumFragments {
			get {
				return ReadUshortFromByteArray (this._pktData, HEADER_SIZE + 16);
			}
			set {
				FillUshortIntoByteArray (value, this._pktData, HEADER_SIZE + 16);
			}
		}
		public ushort FragmentIndex {
			get {
				return ReadUshortFromByteArray (this._pktData, HEADER_SIZE + 18);
			}
			set {
				FillUshortIntoByteArray (value, this._pktData, HEADER_SIZE + 18);
			}
		}
		public uint Length {
			get {
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE + 20);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE + 20);
			}
		}
		/// <summary>
		/// The getter sizes the payload from the buffer length, not from Length. A 58-byte buffer
		/// yields the 10 bytes at offsets 48 to 57, and a buffer of 48 bytes or fewer gives null.
		/// </summary>
		public byte[] Data{
			get {
				int length = this._pktData.Length - HEADER_SIZE - HEADER_SIZE;
				if (length <= 0) {
					return null;
				}
				byte[] res = new byte[length];
				Array.Copy (this._pktData, HEADER_SIZE + HEADER_SIZE, res, 0, length);
				return res;
			}
			set {
				Length = (uint)value.Length;
				Array.Copy ((Array)value, 0, this._pktData, HEADER_SIZE + HEADER_SIZE, value.Length);
			}
		}
		/// <summary>
		/// data must not be null, since data.Length is read while calling the base. NumFragments
		/// and FragmentIndex are not assigned here.
		/// </summary>
		public S3NetDPBReadReplyPacket(uint port, uint device, uint command, ErrorCodes error, byte[] data)
			: base(OpCodes.S3DPBRead | OpCodes.ReplyFlag, data.Length + HEADER_SIZE)
		{
			this.Port = port;
			this.Device = device;
			this.DPBCommand = command;
			this.ErrorCode = error;
			this.Data = data;
		}
		public S3NetDPBReadReplyPacket(byte[] pkt)
			: base(pkt)
		{ }
	}
}
