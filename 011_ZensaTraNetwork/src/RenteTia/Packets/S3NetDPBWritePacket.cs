/*
 * Packs an S3DPBWrite request with an optional payload. Port, device, DPB command, timeout and
 * payload length occupy offsets 24 to 43, making up the 20-byte HEADER_SIZE, and the payload
 * starts at offset 44 (24 + HEADER_SIZE). The first constructor builds a packet; the second wraps
 * received bytes.
 */
using System;

namespace ZensaTra.Network.RenteTia.Packets
{
	public class S3NetDPBWritePacket : S3NetPacket
	{
		const int HEADER_SIZE = 20;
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
		public uint Timeout {
			get {
				return ReadUintFromByteArray (this._pktData, 36);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 36);
			}
		}
		public uint Length {
			get {
				return ReadUintFromByteArray (this._pktData, 40);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 40);
			}
		}
		/// <summary>
		/// The getter returns whatever lies past offset 44, so a 54-byte buffer gives 10 bytes and
		/// a 44-byte one gives null. The setter writes Length 0 for null and copies nothing.
		/// </summary>
		public byte[] Data{
			get {
				int length = this._pktData.Length - 24 - HEADER_SIZE;
				if (length <= 0) {
					return null;
				}
				byte[] res = new byte[length];
				Array.Copy (this._pktData, 24 + HEADER_SIZE, res, 0, length);
				return res;
			}
			set {
				if (value == null) {
					Length = 0;
					return;
				}
				Length = (uint)value.Length;
				Array.Copy ((Array)value, 0, this._pktData, 24 + HEADER_SIZE, value.Length);
			}
		}
		public S3NetDPBWritePacket(uint port, uint device, uint command, uint timeout, byte[] data = null)
			: base(OpCodes.S3DPBWrite, ((data == null) ? 0 : data.Length) + HEADER_SIZE)
		{
			this.Port = port;
			this.Device = device;
			this.DPBCommand = command;
			this.Timeout = timeout;
			this.Data = data;
		}
		public S3NetDPBWritePacket(byte[] pkt)
			: base(pkt)
		{ }
	}
}
