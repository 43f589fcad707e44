/*
 * Reads and writes node and port parameters of one device, one UDP request and reply per call.
 * Each public method builds a payload that starts with a two-byte item count, low byte first. It
 * then runs the blocking Exchange on a thread-pool task and parses the reply into a list. A reply
 * that is too short or carries the wrong opcode yields null. Exchange holds no lock, so run one
 * call at a time so each reply reaches the call that sent its request.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using ZensaTra.Network.RenteTia.Packets;
using ZensaTra.Network.RenteTia.Parameters;
using System.Collections.Generic;

namespace ZensaTra.Network.RenteTia
{
	public class S3NetParameterAsyncConnection
	{
		const int RECEIVE_TIMEOUT = 1000;

		UdpClient _udpClient;
		IPEndPoint _remoteIPE;

		public IPAddress RemoteIP => _remoteIPE.Address;

		public S3NetParameterAsyncConnection(IPAddress localIP, IPAddress remoteIP)
		{
			_udpClient = new UdpClient(new IPEndPoint(localIP, 0));
			_remoteIPE = new IPEndPoint(remoteIP, 17740);
			// Connect sets the default destination, which is why Exchange can call Send without an
			// endpoint.
			_udpClient.Connect(_remoteIPE);
			// Makes a blocking Receive throw a SocketException after one second with no datagram.
			_udpClient.Client.ReceiveTimeout = RECEIVE_TIMEOUT;
		}

		/// <summary>
		/// Sends the request and waits for its reply. A reply that came too late for an earlier
		/// request is dropped first, and a lost one ends the call with a SocketException after
		/// RECEIVE_TIMEOUT ms.
		/// </summary>
		UdpReceiveResult Exchange(S3NetPacket pkt)
		{
			IPEndPoint from = null;
			while (_udpClient.Available > 0) _udpClient.Receive(ref from);
			_udpClient.Send(pkt.PacketBytes, pkt.PacketBytes.Length);
			byte[] reply = _udpClient.Receive(ref from);
			return new UdpReceiveResult(reply, from);
		}

		public void Close() => _udpClient.Close();

		/// <summary>
		/// A null list sends the bare opcode, which is what GetNodeParametersAllAsync sends.
		/// Otherwise each ID gets a 4-byte slot with only its low two bytes written, e.g. 3 IDs
		/// give a 14-byte payload.
		/// </summary>
		public Task<List<NodeSettingResponse>> GetNodeParametersAsync(List<NodeParameterIDs> lIDs) => Task.Run(() =>
		{
			// prepare
			S3NetPacket pkt;
			if(lIDs == null)
			{
				pkt = new S3NetPacket(OpCodes.NodeParameters);
			}
			else
			{
				byte[] data = new byte[lIDs.Count * 4 + 2];
				PutUShortIntoData((ushort)lIDs.Count, data, 0);

				int i = 0;
				foreach (NodeParameterIDs id in lIDs)  
					PutUShortIntoData((ushort)id, data, 2 + 4*(i++));

				pkt = new S3NetPacket(OpCodes.NodeParameters, data);
			}

			// send packet and wait for reply
			var response = Exchange(pkt);

			// parse
			return TryParseNodeSettingResponse(response);
		});

		public Task<List<NodeSettingResponse>> GetNodeParametersAllAsync() => GetNodeParametersAsync(null);

		/// <summary>
		/// The payload is the 16-bit count followed by each setting's AsBytes in list order; the
		/// 65535 check keeps the count from wrapping in the ushort cast.
		/// </summary>
		public Task<List<NodeSettingResponse>> SetNodeParametersAsync(List<NodeSetting> lSettings) => Task.Run(() =>
		{
			// prepare
			if (lSettings.Count > 65535)
				throw new ArgumentOutOfRangeException("maximum number of node settings exceeded");

			ushort count = (ushort)lSettings.Count;
			byte[] nsData;
			using (var ms = new System.IO.MemoryStream())
			{
				ms.WriteByte((byte)(count & 0xFF));
				ms.WriteByte((byte)(count >> 8));
				lSettings.ForEach(ns => ms.Write(ns.AsBytes, 0, ns.AsBytes.Length));
				// ToArray still returns the contents after a MemoryStream is closed.
				ms.Close();
				nsData = ms.ToArray();
			}
			var pkt = new S3NetPacket(OpCodes.NodeParameters, nsData);

			// send packet and wait for reply
			var response = Exchange(pkt);

			// parse
			return TryParseNodeSettingResponse(response);
		});

		public Task<List<PortSettingResponse>> GetPortParametersAsync(List<PortParameterAddress> lPPA) => Task.Run(() =>
		{
			// Each address writes itself into its own 5-byte slot after the 2-byte count; e.g. 4
			// addresses need 22 bytes.
			byte[] data = new byte[lPPA.Count*5 + 2];
			PutUShortIntoData((ushort)lPPA.Count, data, 0);

			int i = 0;
			foreach (var ppa in lPPA) ppa.PutIntoBytes(data, 2 + (i++ * 5));

			// prepare
			var pkt = new S3NetPacket(OpCodes.PortParameters, data);

			// send packet and wait for reply
			var response = Exchange(pkt);

			// parse
			return TryParsePortSettingResponse(response);
		});

		public Task<List<PortSettingResponse>> SetPortParametersAsync(List<PortSetting> lSettings) => Task.Run(() =>
		{
			// prepare
			if (lSettings.Count > 65535)
				throw new ArgumentOutOfRangeException("Maximum number of port settings exceeded");

			ushort count = (ushort)lSettings.Count;
			byte[] psData;
			using (var ms = new System.IO.MemoryStream())
			{
				ms.WriteByte((byte)(count & 0xFF));
				ms.WriteByte((byte)(count >> 8));
				lSettings.ForEach(ps => ms.Write(ps.AsBytes, 0, ps.AsBytes.Length));
				ms.Close();
				psData = ms.ToArray();
			}
			var pkt = new S3NetPacket(OpCodes.PortParameters, psData);

			// send packet and wait for reply
			var response = Exchange(pkt);

			// parse
			return TryParsePortSettingResponse(response);
		});

		/// <summary>
		/// Needs more than 2 bytes before parsing; a failed parse or another opcode yields null. A
		/// missing reply instead faults the task with the SocketException from Exchange.
		/// </summary>
		List<NodeSettingResponse> TryParseNodeSettingResponse(UdpReceiveResult udpResult)
		{
			if (udpResult.Buffer.Length > 2)
			{
				var pkt = S3NetPacket.Parse(udpResult.Buffer);
				if (pkt != null && (pkt.OpCode == (OpCodes.NodeParameters | OpCodes.ReplyFlag)))
				{
					return NodeSettingResponse.GetSettingsFromBytes(pkt.Payload);
				}
			}
			return null;
        }

		List<PortSettingResponse> TryParsePortSettingResponse(UdpReceiveResult udpResult)
		{
			if (udpResult.Buffer.Length > 2)
			{
				var pkt = S3NetPacket.Parse(udpResult.Buffer);
				if (pkt != null && (pkt.OpCode == (OpCodes.PortParameters | OpCodes.ReplyFlag)))
				{
					return PortSettingResponse.GetSettingsFromBytes(pkt.Payload);
				}
			}
			return null;
		}

		/// <summary>
		/// Little-endian: 0x1234 is stored as 0x34 then 0x12.
		/// </summary>
		static void PutUShortIntoData(ushort u, byte[] data, int pos)
		{
			data[pos] = (byte)(u & 0xFF);
			data[pos + 1] = (byte)(u >> 8);
		}
		/// <summary>
		/// Reads the same low-byte-first order that PutUShortIntoData writes.
		/// </summary>
		static ushort GetUShortFromData(byte[] data, int pos) => (ushort)(data[pos] | (data[pos + 1]<<8));


	}
}
