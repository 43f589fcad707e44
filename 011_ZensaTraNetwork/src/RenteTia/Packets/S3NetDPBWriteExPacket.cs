/*
 * Packs an S3DPBWriteEx request that carries one fragment of a write. Port, device, DPB command,
 * timeout, a 16-bit fragment count and index, and a payload length fill offsets 24 to 47, and the
 * fragment's bytes follow from offset 48. The first constructor builds a packet from one
 * fragment's values and its data; the second wraps received bytes and reads fields from the same
 * shared buffer.
 */
using System;
using ZensaTra.Network.RenteTia;

namespace ZensaTra.Network.RenteTia.Packets
{
	public class S3NetDPBWriteExPacket : S3NetPacket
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
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE + 8);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE + 8);
			}
		}
		public uint Timeout {
			get {
				return ReadUintFromByteArray (this._pktData, HEADER_SIZE + 12);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, HEADER_SIZE + 12);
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
		/// Payload size comes from the buffer length rather than Length, so a buffer of 48 bytes or
		/// fewer returns null. Setting null stores Length 0 and copies nothing.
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
				if (value == null) {
					Length = 0;
					return;
				}
				Length = (uint)value.Length;
				Array.Copy ((Array)value, 0, this._pktData, HEADER_SIZE + HEADER_SIZE, value.Length);
			}
		}
		/// <summary>
		/// A null data is accepted: the base gets no extra bytes beyond HEADER_SIZE and Length is
		/// written as 0. fragmentIndex comes before totalFragments in the arguments, while the
		/// buffer holds NumFragments at offset 40 before FragmentIndex at 42.
		/// </summary>
		public S3NetDPBWriteExPacket(uint port, uint device, uint command, ushort fragmentIndex, ushort totalFragments, uint timeout, byte[] data)
			: base(OpCodes.S3DPBWriteEx, ((data == null) ? 0 : data.Length) + HEADER_SIZE)
		{
			this.Port = port;
			this.Device = device;
			this.DPBCommand = command;
			this.Timeout = timeout;
			this.FragmentIndex = fragmentIndex;
			this.NumFragments = totalFragments;
			this.Data = data;
		}
		public S3NetDPBWriteExPacket(byte[] pkt)
			: base(pkt)
		{ }
	}
}
