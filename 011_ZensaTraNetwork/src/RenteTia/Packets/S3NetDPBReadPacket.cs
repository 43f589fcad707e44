/*
 * Packs an S3DPBRead request of four uint fields (port, device, DPB command and timeout) at
 * offsets 24, 28, 32 and 36. Together they fill the 16 bytes of HEADER_SIZE passed to the base.
 * One constructor builds a new packet and sets each field; the other wraps received bytes, whose
 * fields are read on demand.
 */
namespace ZensaTra.Network.RenteTia.Packets
{
	public class S3NetDPBReadPacket : S3NetPacket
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
		public uint Timeout {
			get {
				return ReadUintFromByteArray (this._pktData, 36);
			}
			set {
				FillUintIntoByteArray (value, this._pktData, 36);
			}
		}
		public S3NetDPBReadPacket(uint port, uint device, uint command, uint timeout)
			: base(OpCodes.S3DPBRead, HEADER_SIZE)
		{
			this.Port = port;
			this.Device = device;
			this.DPBCommand = command;
			this.Timeout = timeout;
		}
		public S3NetDPBReadPacket(byte[] data)
			: base(data)
		{ }
	}
}
