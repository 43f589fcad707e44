/*
 * Runs one broadcast write command and gathers the fragmented replies of up to 64 devices.
 * QueryAsync allocates the per-device slots, starts the timeout timer and sends the packet. From
 * then on PacketReceivedHandler drives a state machine: it first expects the write acknowledgement
 * echoing the sent packet, then read replies whose fragments go into the slot indexed by the
 * replying device number. The query ends through NotifyFinished, either on the first reply flagged
 * as last or through Error on a mismatch, failure code, unexpected packet or timer expiry. Replies
 * then lists each device with a complete assembly, and Close releases the assemblies and the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Timers;
using ZensaTra.Network.RenteTia.Packets;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// handles sends a broadcast command and communicates with the received replies
    /// </summary>
    public class RenteTiaBroadcastQuery
    {
        /// <summary>
        /// Size of the reply slot array; read replies from device numbers 64 and up get no slot.
        /// </summary>
        private const int MAX_DEVICES = 64;

        private volatile bool _finished = false;
        public bool HasFinished => _finished;

        public bool HasError => !string.IsNullOrEmpty(_errString);
        public string ErrorString => _errString;

        /// <summary>
        /// Builds a new list on every read, using each slot index as the device number; slots still
        /// assembling are left out. It needs _assemblies, which exists only from QueryAsync until
        /// Close.
        /// </summary>
        public List<S3NetReply> Replies
        {
            get {
                List<S3NetReply> lret = new List<S3NetReply>();
                for (int i = 0; i < _assemblies.Length; i++)
                    if (_assemblies[i] != null && _assemblies[i].State == ReplyAssembly.ReplyState.Complete)
                        lret.Add(new S3NetReply((byte) i, _assemblies[i].Reply));
                return lret;
            }
        }
        /// <summary>
        /// Stops the timer before raising FinishedQuery and sets _finished only after the handlers
        /// return, so a handler still sees HasFinished as false.
        /// </summary>
        private void NotifyFinished()
        {
            if (_timeoutTimer != null) _timeoutTimer.Stop();
            FinishedQuery?.Invoke(this, null);
            _finished = true;
        }
        public event EventHandler FinishedQuery;

        /// <summary>
        /// Timeout in milliseconds, used as the timer interval.
        /// </summary>
        private int _timeout = 3000;

        public int Timeout
        {
            get { return _timeout; }
            // Only negative values are rejected. The value is read when QueryAsync creates the
            // timer, so a later change doesn't affect a query already running.
            set
            {
                if (value < 0) throw new ArgumentException("timeout must be a non-zero number.");
                _timeout = value;
            }
        }
        
        private RenteTiaRXConnection _conn;

        private ReplyAssembly[] _assemblies;
        private ConnectionState _state;
        private S3NetDPBWritePacket _pktWrite;
        private System.Timers.Timer _timeoutTimer;
        private string _errString;

        /// <summary>
        /// creates a new s3net broadcast command
        /// </summary>
        /// <param name="localIP"></param>
        /// <param name="remoteIP"></param>
        /// <param name="pktWrite"></param>
        public RenteTiaBroadcastQuery(IPAddress localIP, IPAddress remoteIP, S3NetDPBWritePacket pktWrite)
        {
            // The broadcast target is the device value with all bits set; any other target is
            // refused before the connection is opened.
            if (pktWrite.Device != 0xFFFFFFFF) throw new ArgumentException("for a broadcast query, device field of packet must be set to 'all'");
            _conn = new RenteTiaRXConnection(localIP, remoteIP);
            _conn.PacketReceived += PacketReceivedHandler;
            _pktWrite = pktWrite;
            _state = ConnectionState.Init;
        }

        /// <summary>
        /// initiates sending of the given broadcast query
        /// </summary>
        public void QueryAsync()
        {
            // Fresh slots on each call; a slot is created when its device's first read reply
            // arrives.
            _assemblies = new ReplyAssembly[MAX_DEVICES];
            
            _state = ConnectionState.SendingQuery;
            _timeoutTimer = new System.Timers.Timer(_timeout);
            // Elapsed runs on a thread-pool thread; in any state but Finished it ends the query
            // with an error naming the state the query was in.
            _timeoutTimer.Elapsed += (s, e) =>
            {
                if (_state != ConnectionState.Finished)
                    Error ("timeout occured in state=" + _state.ToString());
            };

            _timeoutTimer.Start();

            // send the broadcast packet for this query
            _conn.SendData(_pktWrite);
        }

        /// <summary>
        /// closes the connection 
        /// </summary>
        public void Close()
        {
            // disacrd assemblies
            if(_assemblies != null)
            {
                for (int i = 0; i < _assemblies.Length; i++)
                    if (_assemblies[i] != null)
                    {
                        _assemblies[i].Dispose();
                        _assemblies[i] = null;
                    }
                _assemblies = null;
            }

            // close connection
            if (_conn != null)
            {
                // The field is cleared even if closing throws, so a second Close doesn't close it
                // again.
                try { _conn.Close(); }
                finally { _conn = null; }
            }
        }

        // ---------------Private Area ------------------

        /// <summary>
        /// set the query to error state, display message and fire the finsihed event
        /// </summary>
        /// <param name="errString">the error message to be shown</param>
        private void Error(string errString)
        {
            _state = ConnectionState.Error;
            _errString = errString;

            // issue finished event here if error has occured
            NotifyFinished();
        }

        /// <summary>
        /// the central handler receiving all incoming packets
        /// </summary>
        /// <param name="sender">the object sending event</param>
        /// <param name="eArgs">event argument: received packet</param>
        private void PacketReceivedHandler(object sender, S3NetPacketReceivedEventArgs eArgs)
        {
            // The first packet after sending must be the write acknowledgement; any other packet
            // type ends the query with an error.
            if(_state == ConnectionState.SendingQuery) // expecting query reply
            {
                var writeReply = eArgs.S3NetPacket as S3NetDPBWriteReplyPacket;
                if(writeReply != null)
                {
                    // The acknowledgement must echo the port, device and command of the sent
                    // packet.
                    if(writeReply.Port != _pktWrite.Port || writeReply.Device != _pktWrite.Device || writeReply.DPBCommand != _pktWrite.DPBCommand)
                    {
                        _state = ConnectionState.Error;
                        Error("Mismatched write reply received");
                        return;
                    }
                    if(writeReply.ErrorCode != 0) // transmission error, send was not succeeded
                    {
                        _state = ConnectionState.Error;
                        Error("Write error: " + writeReply.ErrorCode.ToString() + " (" + writeReply.ErrorCodeRAW.ToString() + ")");
                        return;
                    }
                    // all ok, can switch to receiving reply part
                    _state = ConnectionState.ReceivingReplies;
                }
                else
                {
                    Error("Unexpected Reply in state=" + _state.ToString());
                    return;
                }
            }
            else if(_state == ConnectionState.ReceivingReplies) // expecting to read all replies or ends after timeout
            {
                var readReply = eArgs.S3NetPacket as S3NetDPBReadReplyPacket;
                if(readReply != null && _state == ConnectionState.ReceivingReplies)
                {
                    // Read replies carry the command with bit 0x4000 set, e.g. a sent 0x0012 must
                    // come back as 0x4012; the device isn't compared because each reply names its
                    // own sender.
                    if(readReply.Port != _pktWrite.Port || readReply.DPBCommand != (_pktWrite.DPBCommand | 0x4000u))
                    {
                        Error("mismatched read reply received");
                        return;
                    }
                    // ReplyOKLast also counts as success and marks the final fragment.
                    if(readReply.ErrorCode != 0 && readReply.ErrorCode != ErrorCodes.ReplyOKLast)
                    {
                        Error("read error: " + readReply.ErrorCode.ToString() + " (" + readReply.ErrorCodeRAW.ToString() + ")");
                        return;
                    }
                    // if node address invalid, skip packet
                    if (readReply.Device < _assemblies.Length)
                    {
                        // Fragments from one device pile up in one assembly, which Replies reports
                        // once it is complete.
                        if(_assemblies[readReply.Device] == null) _assemblies[readReply.Device] = new ReplyAssembly();
                        _assemblies[readReply.Device].AddFragment(readReply);
                        
                        // The first fragment flagged as last, from any device, finishes the whole
                        // query; packets after that are ignored because the state is Finished.
                        if(readReply.ErrorCode == ErrorCodes.ReplyOKLast)
                        {
                            _state = ConnectionState.Finished;
                            NotifyFinished();
                        }
                    }
                    // restart the timeout on each received packet
                    _timeoutTimer.Stop();
                    // The restart also runs for out-of-range devices, so any matching read reply
                    // keeps the query alive.
                    _timeoutTimer.Start();
                }
                else
                {
                    Error("Unexpected Reply in state=" + _state.ToString());
                    return;
                }
            }
            // else: ignore packet
        }
        /// <summary>
        /// In Init, Error and Finished the handler ignores incoming packets.
        /// </summary>
        private enum ConnectionState
        {
            Init, SendingQuery, ReceivingReplies, Error, Finished
        }
    }
}
