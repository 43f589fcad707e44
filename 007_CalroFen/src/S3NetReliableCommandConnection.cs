using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using VellaRia.Logging;
using ZensaTra.Network;
using ZensaTra.Network.RenteTia.Packets;
using ZensaTra.Network.RenteTia;
using ZensaTra.DPB;
using CalroFen.model;


namespace CalroFen
{
    /// <summary>
    /// Wrapper for an RenteTia-Connection that supports:
    /// - Device & Port
    /// - DPBCommand (opcode & mode)
    /// - Write & Read
    /// - Timeouts & Retries
    /// </summary>
    public class S3NetReliableCommandConnection
    {
        public enum SendStatus
        { 
            Succeeded,
            WriteTimeout,
            WriteFailed,
            ReplyTimeout,
            ReplyFailed
        }
        
        /// <summary>
        /// The number of resends per fragment after the first send; 2 means up to 3 sends.
        /// </summary>
        private const int DEFAULT_RETRIES = 2;
        private const uint DEFAULT_TIMEOUT = 300;
        //"Time to timeout" as reported by node is globally timeout - this value.
        private const uint TIMEOUT_TO_NETTIMEOUT = 50;

        //low level udp
        private UdpClient _udp;
        private IPEndPoint _ipeRemote;
        private S3Node _node;



        //receiver-loop
        private Thread _thReceiver;
        private volatile bool _running;

        private enum ConnStates { Idle, WaitForWriteReply, WaitForReadReply, Error}
        private ConnStates _state = ConnStates.Idle;

        private int _maxRetries = DEFAULT_RETRIES;
        private uint _timeout = DEFAULT_TIMEOUT;


        /// <summary>
        /// This is written by the receiver thread and read by SendCommand after _areRxReply is set
        /// or its wait times out.
        /// </summary>
        private byte[] _replyData; //save reply here
        
        // save current parameters for command here
        private struct CurrentCommandStruct
        {
            public uint device;
            public uint port;
            public DPBCommand.OpCodes opCode;
        }
        /// <summary>
        /// The receiver thread compares replies against this. ResetForNewCommand replaces it before
        /// anything is sent for a new command.
        /// </summary>
        private CurrentCommandStruct _currentCommand = new CurrentCommandStruct();
        
        private volatile bool _lastCommandSuccess = false;

        private AutoResetEvent _areRxWrite;
        private AutoResetEvent _areRxReply;

        private ReplyAssembly _fragReply;

        /// <summary>
        /// max number of retries for each fragment
        /// </summary>
        public int Retries { get { return _maxRetries; } set { _maxRetries = value; } }
        /// <summary>
        /// timeout in millisseconds
        /// </summary>
        public uint Timeout { get { return _timeout; } set { _timeout = value; } }

        public ILogger Logger { get; set; }

        public S3NetReliableCommandConnection(IPAddress ipLocal, IPAddress ipNode)
        {
            _udp = new UdpClient(new IPEndPoint(ipLocal, 0));
            _ipeRemote = new IPEndPoint(ipNode, 17740);
            _areRxWrite = new AutoResetEvent(false);
            _areRxReply = new AutoResetEvent(false);
            _running = true;
            _thReceiver = new Thread(ReceiverLoop);
            // The receiver thread starts straight away and runs until Close or a socket error. It
            // is the only place that reads _udp.
            _thReceiver.Start();
        }

        private void ResetForNewCommand(uint port, uint device, DPBCommand.OpCodes command)
        {
            // The previous command's fragment buffer is disposed and replaced, so late fragments
            // of the old reply cannot mix into the new one.
            _currentCommand = new CurrentCommandStruct { device = device, port = port, opCode = command };
            if (_fragReply != null)
                _fragReply.Dispose();
            _fragReply = new ReplyAssembly();
            _replyData = null;                
            _lastCommandSuccess = false;
            _areRxReply.Reset();
        }
        /// <summary>
        /// Sends raw byte command to S3Net-Node - blocks until success/retries exhausted/failure
        /// </summary>
        /// <param name="port">Port on node to send command to</param>
        /// <param name="device">Device on port to send command to - broadcasts are not allowed!</param>
        /// <param name="command">DPBCommand opCode (without mode bits)</param>
        /// <param name="data">Data (optional - null to ignore)</param>
        /// <param name="maxSliceSize">Max data length in each S3NetWrite packet</param>
        /// <returns>response with success flag and reply data</returns>
        public CommandResponse SendCommand(uint port, uint device, DPBCommand.OpCodes command, byte[] data, int maxSliceSize)
        {
            // Device index 255 and above is rejected because broadcasts to devices are not
            // supported.
            if (device >= 255)
                throw new ArgumentOutOfRangeException("method does not support broadcasting to devices");

            ResetForNewCommand(port, device, command);

            // vars for WRITE-reply listener
            bool success = false;

            //fragment packets
            ushort n;
            if (data == null || data.Length == 0)
                n = 1;
            else
            {
                // Ceiling division: 1000 bytes with a maxSliceSize of 256 gives 4 fragments, of
                // 256, 256, 256 and 232 bytes. A maxSliceSize of zero or less is not checked.
                int _n = (data.Length + maxSliceSize - 1) / maxSliceSize;
                if (_n > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException("too much fragments. data too long.");
                n = (ushort)_n;
            }
            int sent = 0;
            // loop for Fragment & retry
            for (ushort i = 0; i < n; )
            {
                int attempts = 0;
                Boolean writeOK = false;
                S3NetPacket p = null;
                if (n > 1) // (Fragmented) S3NetWriteEx
                {
                    // The slice is cut once per fragment and reused for its retries. sent moves
                    // forward only once per fragment.
                    int dataLen = Math.Min(maxSliceSize, data.Length - sent);
                    byte[] slice = new byte[dataLen];
                    Array.Copy(data, sent, slice, 0, dataLen);
                    // i is the zero-based fragment index sent in the packet. It is incremented
                    // below only for the log messages.
                    p = new S3NetDPBWriteExPacket(port, device, (uint)command, i, n, Timeout, slice);
                    sent += dataLen;
                }
                else // a single S3NetWrite (nonfragmented) packet
                {
                    // Data that is null or fits in one slice goes in a plain write packet without
                    // fragment fields.
                    p = new S3NetDPBWritePacket(port, device, (uint)command, Timeout, data);
                    //data was sent
                }
                i++; // i = currentPackageNum 1..._n for the rest of the try

                do // - try to write package once (sentCount = i)
                {
                    _state = ConnStates.WaitForWriteReply;
                    // The event is reset before each send, so a late ack from an earlier send
                    // cannot be taken as this send's ack.
                    _areRxWrite.Reset();
                    LogLine(LogLevel.Trace, "sending s3net packet: " + p.ToString());
                    _udp.Send(p.PacketBytes, p.PacketBytes.Length, _ipeRemote);
                    // A mismatched or failed ack also sets the event. _lastCommandSuccess is what
                    // tells a real acknowledgement apart from those.
                    success = _areRxWrite.WaitOne((int)Timeout + (int)TIMEOUT_TO_NETTIMEOUT);

                    if (!success)
                    {
                        LogLine(LogLevel.Warn, "Write Packet " + i + "/" + n + " timed out. Retrying " + attempts + ".");
                    }
                    else if (!_lastCommandSuccess)
                    {
                        LogLine(LogLevel.Warn, "Write Packet " + i + "/" + n + " failed. Retrying " + attempts + ".");
                    }
                    else //WriteCommandSuccessful => continue sending
                    {
                        LogLine(LogLevel.Trace, "Write Packet " + i + "/" + n + " acked by node.");
                        writeOK = true;
                    }
                } while (!writeOK && (attempts++ < _maxRetries));
                // end of i-th package/attempt to write i-th package
                
                // return failure if write for i-th package fails even with retries
                if (!writeOK)
                    return new CommandResponse(new DPBCommand(_currentCommand.opCode), false); // a read dpb command
            } // no more packages to send (but still got to read packages

            // still got to wait for reply to command = read data

            _areRxReply.WaitOne((int)Timeout + (int)TIMEOUT_TO_NETTIMEOUT);

            if (_replyData != null)
            {
                return new CommandResponse(new DPBCommand(_currentCommand.opCode), true, _replyData); // a read dpb command
            }
            // read reply failed

            return new CommandResponse(new DPBCommand(_currentCommand.opCode), false); // a read dpb command
        }

        /// <summary>
        /// releases all ressources
        /// </summary>
        public void Close()
        {
            _running = false;
            _udp?.Close();
            // Join returns once closing the socket makes Receive throw and the loop sees _running
            // as false. The client is dropped only then, so the loop never reads a null client.
            _thReceiver.Join();
            _udp = null;
        }

        private void ReceiverLoop()
        {
            //Idle - wait for writereply with correct port & command 
            bool error = false;
            IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 0);
            while (_running && !error)
            {
                byte[] buffer = null;
                //receive
                try
                {
                    // After Close, _udp is closed, so Receive throws one of the exceptions caught
                    // below.
                    buffer = _udp.Receive(ref ipe);
                    LogLine(LogLevel.Trace, "RxLoop: Received udp packet with length " + buffer.Length + " from " + ipe.Address.ToString());
                }
                catch (SocketException se)
                {
                    //if only closed, catch exception and return.
                    if (_running) // then error!
                    {
                        LogLine(LogLevel.Error, "RxLoop: SocketException: " + se.Message);
                        error = true;
                    }
                }
                catch (ObjectDisposedException oe)
                {
                    if (_running) // then error!
                    {
                        LogLine(LogLevel.Error, "RxLoop: Exception: " + oe.Message);
                        error = true;
                    }
                }
                // received packet:
                // check if packet is from node
                if (buffer != null && buffer.Length > 0 && ipe.Equals(_ipeRemote))
                {
                    // parse packet
                    S3NetPacket packet = S3NetPacket.Parse(buffer);
                    if (packet == null)
                    {
                        LogLine(LogLevel.Warn, "RxLoop: could not parse S3Net packet. Ignoring.");
                    }
                    else
                    {
                        // case S3NetDPBWriteReply: read data prepared...?
                        if (packet is S3NetDPBWriteReplyPacket)
                        {
                            // only accept this while waiting for write reply
                            if (_state == ConnStates.WaitForWriteReply)
                            {
                                LogLine(LogLevel.Trace, "RxLoop: received WriteReply");
                                // only accept matching replies
                                S3NetDPBWriteReplyPacket p = (S3NetDPBWriteReplyPacket)packet;
                                // Only the low 14 bits are compared, which strips the mode bits
                                // from the echoed command before matching the opcode.
                                if (p.Port != _currentCommand.port || p.Device != _currentCommand.device ||
                                    (p.DPBCommand & 0x3FFF) != (uint)_currentCommand.opCode)
                                {
                                    LogLine(LogLevel.Warn, "RxLoop: write reply does not match command.");
                                    _lastCommandSuccess = false;
                                }
                                else if (p.ErrorCode != RenteTia.ErrorCodes.NoError && p.ErrorCode != RenteTia.ErrorCodes.LastFragment)
                                {
                                    LogLine(LogLevel.Warn, "RxLoop: write reply has error " + p.ErrorCode.ToString());
                                    _lastCommandSuccess = false;
                                }
                                else
                                {
                                    LogLine(LogLevel.Trace, "RxLoop: write reply OK");
                                    _lastCommandSuccess = true;
                                    // Read replies are only accepted after a matching, clean write
                                    // ack. Before that they are logged and dropped.
                                    _state = ConnStates.WaitForReadReply;  // from now one, accept read replies too...
                                }
                                _areRxWrite.Set();
                            }
                            else
                            {
                                LogLine(LogLevel.Warn, "RxLoop: received WriteReply in wrong state = " + _state.ToString());
                            }
                        }
                        else if (packet is S3NetDPBReadReplyPacket)
                        {

                            // we only accept this if we're waiting for read reply
                            if (_state == ConnStates.WaitForReadReply)
                            {
                                S3NetDPBReadReplyPacket p = (S3NetDPBReadReplyPacket)packet;
                                LogLine(LogLevel.Trace, "RxLoop: received ReadReply " + p.Port + "|" + p.Device + " - fragment " + p.FragmentIndex + "/" + p.NumFragments + " - ErrorCode = " + p.ErrorCode.ToString());
                                // check if command matches
                                if (p.Port != _currentCommand.port || p.Device != _currentCommand.device ||
                                    (p.DPBCommand & 0x3FFF) != (uint)_currentCommand.opCode)
                                {
                                    LogLine(LogLevel.Warn, "RxLoop: read reply does not match command. Ignored.");
                                    // A mismatched read reply does not set the event, so
                                    // SendCommand keeps waiting for the right one until its
                                    // timeout.
                                    _lastCommandSuccess = false;
                                }
                                else if (p.ErrorCode != RenteTia.ErrorCodes.NoError && p.ErrorCode != RenteTia.ErrorCodes.LastFragment)
                                {
                                    LogLine(LogLevel.Warn, "RxLoop: read reply has error " + p.ErrorCode.ToString());
                                    _lastCommandSuccess = false;
                                    _areRxReply.Set();
                                }
                                else
                                {
                                    LogLine(LogLevel.Trace, "RxLoop: read reply OK. Data Length = " + (p.Data?.Length ?? 0));
                                    // we're done if we got all the data in one packet
                                    if (p.NumFragments == 1)
                                    {
                                        _replyData = p.Data;
                                        _lastCommandSuccess = true;
                                        _areRxReply.Set();
                                    }
                                    else
                                    {
                                        // add to ReplyAssembly - signal if complete
                                        _fragReply.AddFragment(p);
                                        // The last fragment is recognised by either the
                                        // LastFragment code or the final index. If the set is
                                        // incomplete, nothing is signalled and SendCommand times
                                        // out with no data.
                                        if ((p.ErrorCode == RenteTia.ErrorCodes.LastFragment) || 
                                            (p.FragmentIndex == p.NumFragments - 1))
                                        {
                                            if (_fragReply.LockCompleted() == true)
                                            {
                                                _replyData = _fragReply.Reply;
                                                _lastCommandSuccess = true;
                                                _areRxReply.Set();
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                LogLine(LogLevel.Warn, "RxLoop: received ReadReply in wrong state = " + _state.ToString());
                            }
                        }
                    }
                }
            }
        }
        private void LogLine(LogLevel l, string message)
        {
            Logger?.AddEntry(l, "[S3NetReliableCommandConn] " + message);
        }

    }
}
