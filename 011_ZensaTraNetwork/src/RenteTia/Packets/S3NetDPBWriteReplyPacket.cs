/*
 * Wraps the reply to an S3DPBWrite, which carries no payload. Port, device, DPB command and a
 * status code fill the 16 bytes at offsets 24 to 39, under an opcode combining S3DPBWrite with
 * ReplyFlag. The first constructor builds a reply to send; the second wraps received bytes.
 */
using System;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia.Packets
{
	public class S3NetDPBWriteReplyPacket : S3NetPacket
	{
		const int HEADER_SIZE = 16;
		public uint Port {
			get {
				return ReadUintFromByteArray (this._pktData, 24);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 24);
			}
		}
		public uint Device {
			get {
				return ReadUintFromByteArray (this._pktData, 28);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 28);
			}
		}
		public uint DPBCommand {
			get {
				return ReadUintFromByteArray (this._pktData, 32);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 32);
			}
		}
		/// <summary>
		/// Codes that are not members of ErrorCodes are reported as ErrorCodes.Undefined.
		/// ErrorCodeRAW reads the same four bytes at offset 36 without that mapping.
		/// </summary>
		public ErrorCodes ErrorCode {
			get {
				uint rawCode = ReadUintFromByteArray (this._pktData, 36);
				if (Enum.IsDefined (typeof(ErrorCodes), rawCode)) {
					return (ErrorCodes)rawCode;
				}
				return ErrorCodes.Undefined;
			}
			set {
				FillUintIntoByteArray ((uint)value, this._pktData, 36);
			}
		}
		public uint ErrorCodeRAW {
			get {
				return ReadUintFromByteArray (this._pktData, 36);
			}
		}
		public S3NetDPBWriteReplyPacket(uint port, uint device, uint command, ErrorCodes error)
			: base(OpCodes.S3DPBWrite | OpCodes.ReplyFlag, HEADER_SIZE)
		{
			this.Port = port;
			this.Device = device;
			this.DPBCommand = command;
			this.ErrorCode = error;
		}
		public S3NetDPBWriteReplyPacket(byte[] pkt)
			: base(pkt)
		{ }
	}
}
