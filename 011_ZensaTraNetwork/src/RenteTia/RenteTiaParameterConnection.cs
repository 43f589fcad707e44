using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaTra.Network.RenteTia.Parameters;
using ZensaTra.Network.RenteTia.Packets;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// Client for reading and writing node and port parameters on one remote controller at UDP port
    /// 17740; a background thread receives replies while the calling thread sends and waits.
    /// </summary>
    public class RenteTiaParameterConnection
    {
        // lTIMING CONSTRAINTS: this now seems to be a reasonable timeout
        private const int RECEIVE_TIMEOUT = 1000;

        private const int MAX_RETRIES = 3;

        private UdpClient _udpClient;
        private IPEndPoint _remoteIPE;
        private Thread _thRcv;
        private AutoResetEvent _arePacketReceived;
        /// <summary>
        /// Cleared by the caller before each request, written by the receiver thread and read by
        /// the caller after the wait; holds whichever reply list arrived last, node or port.
        /// </summary>
        private object _lastReceivedSettings;
        public IPAddress RemoteIP
        {
            get { return _remoteIPE.Address; }
            // Setting the address always keeps port 17740; replies from any other endpoint are
            // dropped by the receiver.
            set { _remoteIPE = new IPEndPoint(value, 17740); }
        }
        private bool _running = false;
        private bool _error = false;

        /// <summary>
        /// Creates a new Connection object.
        /// </summary>
        /// <param name="localIP">The local IP the connection should be bound to.</param>
        /// <param name="remoteIP">The remote IP that the data should be sent to.</param>
        public RenteTiaParameterConnection(IPAddress localIP, IPAddress remoteIP)
        {
            // Port 0 lets the OS choose the local port; the same socket is used to send and to
            // receive, so replies come back to it.
            _udpClient = new UdpClient(new IPEndPoint(localIP, 0));
            _remoteIPE = new IPEndPoint(remoteIP, 17740);
            _arePacketReceived = new AutoResetEvent(false);

            _thRcv = new Thread(ReceiverLoop);
            _running = true;
            _thRcv.Start();
        }

        /// <summary>
        /// Closes the current connection.
        /// </summary>
        public void Close()
        {
            // Closing the socket makes the blocked Receive throw SocketException, which ends the
            // receiver loop so Join can return.
            _running = false;
            _udpClient.Close();
            _thRcv.Join();
        }

        /// <summary>
        /// Each ID takes a 4-byte slot but only the low 2 bytes are written; e.g. 3 IDs give 2 +
        /// 3*4 = 14 bytes with the count 3 in the first two.
        /// </summary>
        public IList<NodeSettingResponse> GetNodeParameters(NodeParameterIDs[] np)
        {
            byte[] data = new byte[np.Length * 4 + 2];
            // The cast truncates counts above 65535, unlike the set methods, which throw.
            PutUShortIntoData((ushort)np.Length, data, 0);

            for (int i = 0; i < np.Length; i++)
            {
                PutUShortIntoData((ushort)np[i], data, i * 4 + 2);
            }

            var pktSend = new S3NetPacket(OpCodes.NodeParameters, data);

            _lastReceivedSettings = null;
            int retryCtr = 0;
            do
            {
                // Reset before sending so a reply left over from an earlier request does not end
                // this wait at once.
                _arePacketReceived.Reset();
                _udpClient.Send(pktSend.PacketBytes, pktSend.PacketBytes.Length, _remoteIPE);
            } while (!_arePacketReceived.WaitOne(RECEIVE_TIMEOUT) && (++retryCtr) < MAX_RETRIES);
            // On timeout this returns null; a port reply stored there yields null through the
            // cast.
            return _lastReceivedSettings as IList<NodeSettingResponse>;
              
        }

        /// <summary>
        /// Sends a request to fetch all available node parameters
        /// </summary>
        /// <returns>the retrieved NodeSetting</returns>
        public IList<NodeSettingResponse> GetAllNodeParameters()
        {
            // A packet with no payload asks the node for all of its parameters.
            var pktSend = new S3NetPacket(OpCodes.NodeParameters);

            _lastReceivedSettings = null;
            int retryCtr = 0;
            do
            {
                _arePacketReceived.Reset();
                _udpClient.Send(pktSend.PacketBytes, pktSend.PacketBytes.Length, _remoteIPE);
            } while (!_arePacketReceived.WaitOne(RECEIVE_TIMEOUT) && (++retryCtr) < MAX_RETRIES);
            return _lastReceivedSettings as IList<NodeSettingResponse>;
        }

        /// <summary>
        /// Sends a request to the node controller to set the parameter lSettings
        /// </summary>
        /// <param name="lSettings"/>
        /// <returns>all parameter values set by this</returns>
        public IList<NodeSettingResponse> SetNodeParameters(List<NodeSetting> lSettings)
        {
            // The count goes into a 16-bit little-endian header, so more than 65535 settings
            // cannot be encoded.
            if (lSettings.Count > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("maximum number of node settings exceeded");

            ushort n = (ushort)lSettings.Count;
            
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte((byte)(n & 0xFF));
                ms.WriteByte((byte)(n >> 8));
                lSettings.ForEach(ns => ms.Write(ns.AsBytes, 0, ns.AsBytes.Length));
                // ToArray still works after Close on a MemoryStream, so the buffer is read after
                // closing.
                ms.Close();
                data = ms.ToArray();
            }
            var pktSend = new S3NetPacket(OpCodes.NodeParameters, data);

            _lastReceivedSettings = null;
            int retryCtr = 0;
            do
            {
                _arePacketReceived.Reset();
                _udpClient.Send(pktSend.PacketBytes, pktSend.PacketBytes.Length, _remoteIPE);
            } while (!_arePacketReceived.WaitOne(RECEIVE_TIMEOUT) && (++retryCtr) < MAX_RETRIES);
            IList<NodeSettingResponse> lret = _lastReceivedSettings as IList<NodeSettingResponse>;
            return lret;
        }

        public Task<IList<NodeSettingResponse>> SetNodeParametersAsync(List<NodeSetting> lSettings)
        => Task.Run(() => SetNodeParameters(lSettings));

        public IList<PortSettingResponse> GetPortParameters(PortParameterAddress[] pp)
        {
            // Each port address takes 5 bytes after the 2-byte count; e.g. 2 addresses give 2 +
            // 2*5 = 12 bytes.
            byte[] data = new byte[pp.Length * 5 + 2];
            PutUShortIntoData((ushort)pp.Length, data, 0);

            for (int i = 0; i < pp.Length; i++)
            {
                pp[i].PutIntoBytes(data, 2 + (i * 5));
            }

            var pktSend = new S3NetPacket(OpCodes.PortParameters, data);

            _lastReceivedSettings = null;
            int retryCtr = 0;
            do
            {
                _arePacketReceived.Reset();
                _udpClient.Send(pktSend.PacketBytes, pktSend.PacketBytes.Length, _remoteIPE);
            } while (!_arePacketReceived.WaitOne(RECEIVE_TIMEOUT) && (++retryCtr) < MAX_RETRIES);
            return _lastReceivedSettings as IList<PortSettingResponse>;
        }

        public IList<PortSettingResponse> SetPortParameters(PortSetting[] ps)
        {
            if (ps.Length > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("Maximum number of port settings exceeded");

            ushort n = (ushort)ps.Length;
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte((byte)(n & 0xFF));
                ms.WriteByte((byte)(n >> 8));
                for (int i = 0; i < n; i++)
                {
                    ms.Write(ps[i].AsBytes, 0, ps[i].AsBytes.Length);
                }
                ms.Close();
                data = ms.ToArray();
            }
            var pktSend = new S3NetPacket(OpCodes.PortParameters, data);

            _lastReceivedSettings = null;
            int retryCtr = 0;
            do
            {
                _arePacketReceived.Reset();
                _udpClient.Send(pktSend.PacketBytes, pktSend.PacketBytes.Length, _remoteIPE);
            } while (!_arePacketReceived.WaitOne(RECEIVE_TIMEOUT) && (++retryCtr) < MAX_RETRIES);
            IList<PortSettingResponse> lret = _lastReceivedSettings as IList<PortSettingResponse>;
            return lret;
        }

        /// <summary>
        /// This is the main worker thread, which constantly listens for incoming reply packets.
        /// </summary>
        private void ReceiverLoop()
        {
            byte[] data;
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            // A connection reset, reported when the controller is briefly unreachable, is skipped;
            // any other socket error, or the socket closed by Close, ends the loop.
            while (_running && !_error)
            {
                try
                {
                    data = _udpClient.Receive(ref remoteEP);
                }
                catch (SocketException se)
                {
                    data = null;
                    _error = se.SocketErrorCode != SocketError.ConnectionReset || !_running;
                }
                catch (ObjectDisposedException)
                {
                    data = null;
                    _error = true;
                }

                // Only packets from the configured remote endpoint count; anything shorter than 2
                // bytes is ignored before parsing.
                if (data != null && data.Length >= 2 /* minimum length of a packet*/ && remoteEP.Equals(_remoteIPE))
                {
                    S3NetPacket pkt = S3NetPacket.Parse(data);
                    if (pkt != null)
                    {
                        switch (pkt.OpCode)
                        {
                            // A reply carries the request opcode with the reply flag set; other
                            // opcodes are ignored without signalling.
                            case OpCodes.NodeParameters | OpCodes.ReplyFlag:
                                List<NodeSettingResponse> uints = NodeSettingResponse.GetSettingsFromBytes(pkt.Payload);
                            
                                _lastReceivedSettings = uints;
                                _arePacketReceived.Set();
                                break;

                            case OpCodes.PortParameters | OpCodes.ReplyFlag:
                                List<PortSettingResponse> ushorts = PortSettingResponse.GetSettingsFromBytes(pkt.Payload);
                                _lastReceivedSettings = ushorts;
                                _arePacketReceived.Set();
                                break;

                        }
                    }
                }
            }
            Debug.WriteLine("Receiver Loop endend.");
        }

        /// <summary>
        /// writes an ushort as little endian 16 bit value into data starting at position pos.
        /// </summary>
        /// <param name="u"></param>
        /// <param name="data"></param>
        /// <param name="pos"></param>
        private static void PutUShortIntoData(ushort u, byte[] data, int pos)
        {
            // Low byte first; e.g. 0x1234 is written as 0x34, 0x12.
            data[pos] = (byte)(u & 0xFF);
            data[pos + 1] = (byte)(u >> 8);
        }

        /// <summary>
        /// reads an ushort as little endian 16 bit value from data at position pos.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pos"></param>
        private static ushort GetUShortFromData(byte[] data, int pos)
        {
            return (ushort)(data[pos] | ((ushort)data[pos + 1] << 8));
        }
    }
}
