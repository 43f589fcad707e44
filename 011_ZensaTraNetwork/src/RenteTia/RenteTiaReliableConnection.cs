using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZensaTra.Network.RenteTia.Packets;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// Sends commands and sliced data to one device through the bridge at UDP port 17740, waiting
    /// first for the bridge's write reply and then for the device's reply.
    /// </summary>
    public class RenteTiaReliableConnection
    {
        public enum SendStatus { Succeeded, WriteTimeout, WriteFailed, ReplyTimeout, ReplyFailed }

        private const int DEFAULT_RETRANSMIT_COUNT = 2;

        private UdpClient _udpSender;
        private IPEndPoint _remoteIPE;

        /// <summary>
        /// The retries if a command has timed out by not responding from the X-2 device.
        /// </summary>
        private int _maxRetries = DEFAULT_RETRANSMIT_COUNT;
        /// <summary>
        /// Number of attempts per slice or command, not extra retries; 0 or less sends nothing and
        /// returns Succeeded.
        /// </summary>
        public int Retries
        {
            get { return _maxRetries; }
            set { _maxRetries = value; }
        }

        private ushort _lastCommand = 0;
        private Thread _thReceiver;
        private volatile bool _running;

        private AutoResetEvent _evWriteReply;
        private AutoResetEvent _evDeviceReply;

        public IPAddress RemoteIP { get { return _remoteIPE.Address; } }
        /// <summary>
        /// Set by the receiver thread, so it may change while the caller reads it.
        /// </summary>
        public S3NetDPBWriteReplyPacket LastWriteReplyPacket { get { return _pktWriteReply; } }
        public S3NetDPBReadReplyPacket LastReadReplyPacket { get { return _pktDeviceReply; } }

        private S3NetDPBWriteReplyPacket _pktWriteReply;
        private S3NetDPBReadReplyPacket _pktDeviceReply;
        /// <summary>
        /// Creates a new Connection object.
        /// </summary>
        /// <param name="localIP">The local IP the connection should be bound to.</param>
        /// <param name="remoteIP">The remote IP that the data should be sent to.</param>
        public RenteTiaReliableConnection(IPAddress localIP, IPAddress remoteIP)
        {
            _udpSender = new UdpClient(new IPEndPoint(localIP, 0));
            _remoteIPE = new IPEndPoint(remoteIP, 17740);

            _evWriteReply = new AutoResetEvent(false);
            _evDeviceReply = new AutoResetEvent(false);

            _running = true;
            _thReceiver = new Thread(ReceiverLoop);
            _thReceiver.Start();
        }

        /// <summary>
        /// Sends slices of given data for a given S3-Link command.
        /// </summary>
        /// <param name="port">Bridge port</param>
        /// <param name="device">The Device ID or 0xFF for broadcast</param>
        /// <param name="dpbCommand">the command to query</param>
        /// <param name="data">Data for the command: will be sliced accoding to S3-Link-specifications</param>
        /// <param name="maxSliceSize">according to spec., must be smaller than L2L_OPTIMUM_TX_STRUCT_LEN</param>
        /// <param name="timeout">Timeout in milliseconds to wait for an Reply in each iteration</param>
        /// <returns>SendStatus which informs about the current communication status. 
        /// Will also exit if no reply was received from the device before timeout.
        /// </returns>
        public SendStatus SendData(UInt32 port, UInt32 device, ushort dpbCommand, byte[] data, int maxSliceSize, UInt32 timeout)
        {
            // 0xFF and above are rejected, so broadcasts must go through
            // RenteTiaBroadcastQuery.
            if (device >= 0xFF) throw new ArgumentException("command only supports direct sending to one device; no broadcasts");

            _lastCommand = dpbCommand;

            S3NetDPBWriteExPacket pktWrite = null;
            bool replyReceived = false;

            // Ceiling division; e.g. 1000 bytes with maxSliceSize 256 give 4 slices of 256, 256,
            // 256 and 232. maxSliceSize must be above zero.
            ushort nSlices = (ushort)((data.Length + maxSliceSize - 1) / maxSliceSize);
            SendStatus sendStatus = SendStatus.Succeeded;
            ushort sliceCtr = 0;

            // walk through the (abstract) data
            for (int slicePos = 0, cRetries = 0; slicePos < data.Length && cRetries < _maxRetries;)
            {
                //check size of slice
                int sendLength = Math.Min(maxSliceSize, data.Length - slicePos);

                // copy the data subset for this slice
                byte[] sendData = new byte[sendLength];
                Array.Copy(data, slicePos, sendData, 0, sendLength);

                // send the slice; a reply that came after an earlier wait timed out is dropped
                pktWrite = new S3NetDPBWriteExPacket(port, device, dpbCommand, sliceCtr, nSlices, timeout, sendData);
                _evWriteReply.Reset();
                _evDeviceReply.Reset();
                _udpSender.Send(pktWrite.PacketBytes, pktWrite.PacketBytes.Length, _remoteIPE);

                // Waits for the bridge's acknowledgement; 200 ms more than the device timeout
                // passed in the packet.
                replyReceived = _evWriteReply.WaitOne((int)timeout + 200);
                if(!replyReceived)
                {
                    // timeout:
                    cRetries++;
                    sendStatus = SendStatus.WriteTimeout;
                    continue;
                }
                
                // A failed write resends the same slice with the same slice counter.
                if(_pktWriteReply.ErrorCode != 0) // transmission error, send was not succeeded
                {
                    cRetries++;
                    sendStatus = SendStatus.WriteFailed;
                    // send again
                    continue;
                }

                replyReceived = _evDeviceReply.WaitOne((int)timeout + 200);
                if (!replyReceived)
                {
                    // timeout:
                    cRetries++;
                    sendStatus = SendStatus.ReplyTimeout;
                    continue;
                }
                // ReplyOKLast counts as success; any other device error ends the transfer at once
                // without retrying.
                if (_pktDeviceReply.ErrorCode != 0 && _pktDeviceReply.ErrorCode != ErrorCodes.ReplyOKLast)
                {
                    // error status
                    sendStatus = SendStatus.ReplyFailed;
                    break;
                }
                sliceCtr++;
                // invariant: next iteration must process next data
                slicePos += sendLength;
                // The retry count is per slice and starts again after each slice succeeds.
                cRetries = 0;
                sendStatus = SendStatus.Succeeded;
            }
            return sendStatus;
        }

        /// <summary>
        /// Sends the given Reliable-command to the bridge.
        /// </summary>
        /// <param name="port">Bridge port</param>
        /// <param name="device">The Device ID or 0xFF for broadcast</param>
        /// <param name="dpbCommand">The DPB command to send.</param>
        /// <param name="timeout">Timeout in ms. If there is no response after the given timeout, the command timed out.</param>
        /// <returns>The result of the issued command in form of a ReliableSenderStatus object.</returns>
        public SendStatus SendCommand(UInt32 port, UInt32 device, ushort dpbCommand, UInt32 timeout)
        {
            if (device >= 0xFF) throw new ArgumentException("command only supports direct sending to one device; no broadcasts");

            _lastCommand = dpbCommand;
            
            S3NetDPBWritePacket pktWrite = null;
            bool receiveOK = false;
            SendStatus sendStatus = SendStatus.Succeeded;

            for (int cRetries = 0; cRetries < _maxRetries;)
            {
                pktWrite = new S3NetDPBWritePacket(port, device, dpbCommand, timeout);
                // a reply that came after an earlier wait timed out is dropped
                _evWriteReply.Reset();
                _evDeviceReply.Reset();
                _udpSender.Send(pktWrite.PacketBytes, pktWrite.PacketBytes.Length, _remoteIPE);

                receiveOK = _evWriteReply.WaitOne((int)timeout + 200);
                if(!receiveOK)
                {
                    // timeout
                    cRetries++;
                    sendStatus = SendStatus.WriteTimeout;
                    continue;
                }
                if (_pktWriteReply.ErrorCode != 0)
                {
                    // write command failed
                    cRetries++;
                    sendStatus = SendStatus.WriteFailed;
                    continue;
                }

                // packet was received: now wait for device reply
                receiveOK = _evDeviceReply.WaitOne((int)timeout + 200);
                if(!receiveOK)
                {
                    // timeout
                    cRetries++;
                    sendStatus = SendStatus.ReplyTimeout;
                    continue;
                }
                if(_pktDeviceReply.ErrorCode != 0 && _pktDeviceReply.ErrorCode != ErrorCodes.ReplyOKLast)
                {
                    // error status
                    sendStatus = SendStatus.ReplyFailed;
                    break;
                }
                // Setting cRetries is not needed, since the break follows.
                cRetries = int.MaxValue;
                sendStatus = SendStatus.Succeeded;
                break;
            }
            return sendStatus;
        }

        /// <summary>
        /// The central loop to handle incoming packets.
        /// </summary>
        private void ReceiverLoop()
        {
            bool cancel = false;
            byte[] data;
            var remoteEP = new IPEndPoint (IPAddress.Any, 0);

            // A socket error, including the one raised when Close disposes the socket, ends the
            // loop; so does a socket that Close has already disposed or cleared.
            while (_running && !cancel)
            {
                try
                {
                    data = _udpSender?.Receive(ref remoteEP);
                }
                catch (SocketException)
                {
                    data = null;
                    cancel = true;
                }
                catch (ObjectDisposedException)
                {
                    data = null;
                    cancel = true;
                }

                if (data != null && data.Length > 0 && remoteEP.Equals(_remoteIPE))
                {
                    S3NetPacket pkt = S3NetPacket.Parse(data);
                    if (pkt != null)
                    {
                        switch(pkt)
                        {
                            // Write replies come from the bridge, read replies from the device;
                            // each kind wakes its own waiter.
                            case S3NetDPBWriteReplyPacket pktWrite:
                                _pktWriteReply = pktWrite;
                                _evWriteReply.Set();
                                break;

                            case S3NetDPBReadReplyPacket pktRead:
                                _pktDeviceReply = pktRead;
                                _evDeviceReply.Set();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the connection. If you do not call this, the connection will stay
        /// alive after your program has terminated for a few seconds. This will
        /// clutter proxies and may cause timeouts if you try to restart your software
        /// in a short period of time.
        /// </summary>
        public void Close()
        {
            _running = false;
            if (_udpSender != null)
            {
                try { _udpSender.Close(); }
                finally { _udpSender = null; }
            }
            // Thread.Abort is supported on .NET Framework 4.7.2; the loop would end on the socket
            // error anyway.
            try { _thReceiver.Abort(); }
            finally { _thReceiver = null; }
        }

    }
}
