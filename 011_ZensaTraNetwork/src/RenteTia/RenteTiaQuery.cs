/*
 * Runs one request/reply exchange over a RenteTiaRXConnection. QueryAsync sends the stored write
 * packet and starts a timeout timer. PacketReceivedHandler runs on the connection's receive
 * thread: it first expects a write reply that echoes the request, then collects read-reply
 * fragments into a ReplyAssembly until one marked ReplyOKLast arrives. Success, an error or the
 * timer firing each end in NotifyFinished, which raises FinishedQuery and disposes the assembly.
 * QueryBlocking wraps QueryAsync with a wait handle, and Close releases the assembly and the
 * connection.
 */
using ZensaTra.Network.RenteTia.Packets;
using System;
using System.Net;
using System.Threading;
using System.Timers;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// Represents a Query of a sinle RenteTia variable.
    /// </summary>
    public class RenteTiaQuery
    {
        private RenteTiaRXConnection _conn = null;

        private ReplyAssembly _assembly = null;

        /// <summary>
        /// Moves Init, then SendingQuery, then ReceivingReplies, then Finished, or to Error from
        /// either active state; only the two active states accept packets or timeouts.
        /// </summary>
        private ConnectionState _state = ConnectionState.Init;
        private S3NetDPBWritePacket _pktWrite = null;
        private System.Timers.Timer _timeoutTimer = null;

        private string _errString = null;

        /// <summary>
        /// The receive thread and the timer thread change the state under this lock.
        /// </summary>
        private readonly object _sync = new object();

        public bool HasError
        {
            // True only after Error stored a message; QueryAsync clears it at the start of each
            // query.
            get { return !String.IsNullOrEmpty(_errString); }
        }

        public string ErrorString
        {
            get { return _errString; }
        }

        private byte[] _bReply = null;

        public byte[] Reply
        {
            get { return _bReply; }
        }

        private int _timeout = 5000;

        public int Timeout
        {
            get { return _timeout; }
            set
            {
                // Negative values are rejected while zero passes; the value is read only when
                // QueryAsync builds the timer, so a change applies to the next query.
                if (value < 0)
                    throw new ArgumentException("timeout must be a non-zero number.");
                _timeout = value;
            }
        }

        public event EventHandler FinishedQuery;

        private EventWaitHandle _waitFinished = null;

        /// <summary>
        /// Shared end of every finished or failed query: stopping the timer keeps it from firing
        /// later, handlers run before the assembly is disposed and cleared, and when called from
        /// the receive handler or the timer this all happens inside the _sync lock.
        /// </summary>
        private void NotifyFinished()
        {
            if (_timeoutTimer != null) { _timeoutTimer.Stop(); }
            EventHandler handler = FinishedQuery;
            if (handler != null)
            {
                handler(this, null);
            }
            _assembly.Dispose();
            _assembly = null;
        }

        public RenteTiaQuery(IPAddress localIP, IPAddress remoteIP, S3NetDPBWritePacket pktWrite)
        {
            _conn = new RenteTiaRXConnection(localIP, remoteIP);
            _conn.PacketReceived += PacketReceivedHandler;
            _pktWrite = pktWrite;

            _state = ConnectionState.Init;
        }

        public byte[] QueryBlocking()
        {
            // Created per call and set by the FinishedQuery handler; WaitOne returns after
            // success, error or timeout, and Reply stays null unless the query reached Finished.
            _waitFinished = new EventWaitHandle(false, EventResetMode.AutoReset);

            this.FinishedQuery += (object f, EventArgs i) => { _waitFinished.Set(); };

            QueryAsync();
            _waitFinished.WaitOne();
            return this.Reply;
        }


        public void QueryAsync()
        {
            // A fresh assembly per query, since NotifyFinished disposes and nulls the previous
            // one; the result of an earlier run is forgotten.
            _assembly = new ReplyAssembly();
            _errString = null;
            _bReply = null;

            // The state is set before the timer starts and before sending, so a reply arriving at
            // once on the receive thread is already accepted.
            _state = ConnectionState.SendingQuery;
            _timeoutTimer = new System.Timers.Timer(_timeout);
            // Timer callbacks run on a thread-pool thread; the state check keeps a late tick from
            // finishing a query that has already finished or failed.
            _timeoutTimer.Elapsed += (object f, ElapsedEventArgs i) =>
            {
                lock (_sync)
                {
                    if (_state == ConnectionState.SendingQuery || _state == ConnectionState.ReceivingReplies) { Error("timeout occured in state=" + _state.ToString()); }
                }
            };
            _timeoutTimer.Start();

            _conn.SendData(_pktWrite);
        }

        public void Close()
        {
            // NotifyFinished clears the assembly once a query ends, so this only disposes one that
            // is still open.
            if (_assembly != null) { _assembly.Dispose(); }

            if (_conn != null)
            {
                // _conn is cleared even if Close throws, so a second call skips it.
                try { _conn.Close(); }
                finally { _conn = null; }
            }
        }

        /// <summary>
        /// The message is stored before NotifyFinished so FinishedQuery handlers already see
        /// HasError and ErrorString.
        /// </summary>
        private void Error(string errString)
        {
            _state = ConnectionState.Error;
            _errString = errString;
            NotifyFinished();
        }

        private enum ConnectionState
        {
            Init = 0,
            SendingQuery = 1,
            ReceivingReplies = 2,
            Error = 3,
            Finished = 4
        }

        private void PacketReceivedHandler(object sender, S3NetPacketReceivedEventArgs eArgs)
        {
            lock (_sync)
            {
                // We are waiting to receive the packet answer and expecting the S3NetDPBWriteReplyPacket
                if (_state == ConnectionState.SendingQuery)
                {
                    S3NetDPBWriteReplyPacket reply = eArgs.S3NetPacket as S3NetDPBWriteReplyPacket;
                    if(reply != null)
                    {
                        // The write reply must echo the request's port, device and DPB command;
                        // any difference ends the query.
                        if(reply.Port != _pktWrite.Port || reply.Device != _pktWrite.Device || reply.DPBCommand != _pktWrite.DPBCommand)
                        {
                            _state = ConnectionState.Error;
                            Error("Mismatched write reply received");
                            return;
                        }

                        if (reply.ErrorCode != RenteTia.ErrorCodes.ReplyOK)
                        {
                            _state = ConnectionState.Error;
                            Error("Write error: " + reply.ErrorCode.ToString() + " (" + reply.ErrorCodeRAW.ToString() + ")");
                            return;
                        }

                        // Change state to recevieing reply                    
                        _state = ConnectionState.ReceivingReplies;                    
                    }
                    else
                    {
                        // Any other packet type while waiting for the write reply fails the query.
                        Error("Unexpected Reply in state=" + _state.ToString());
                    }
                }
                else if(_state == ConnectionState.ReceivingReplies)
                {

                    S3NetDPBReadReplyPacket reply = eArgs.S3NetPacket as S3NetDPBReadReplyPacket;
                    if (reply != null && _state == ConnectionState.ReceivingReplies)
                    {
                        // A read reply carries the write command with bit 0x4000 set; for example
                        // a write command 0x0012 expects replies with 0x4012.
                        if(reply.Port != _pktWrite.Port || reply.Device != _pktWrite.Device || reply.DPBCommand != (_pktWrite.DPBCommand | 0x4000u))
                        {
                            Error("mismatched read reply received");                        
                            return;
                        }
                        // ReplyOK marks an intermediate fragment and ReplyOKLast the final one;
                        // any other code fails the query before the fragment is stored.
                        if (reply.ErrorCode != RenteTia.ErrorCodes.ReplyOK && reply.ErrorCode != RenteTia.ErrorCodes.ReplyOKLast)
                        {
                            Error("read error: " + reply.ErrorCode.ToString() + " (" + reply.ErrorCodeRAW.ToString() + ")");
                            return;
                        }

                        _assembly.AddFragment(reply);

                        // Only the last-marked fragment triggers the completeness check; Reply is
                        // taken from the assembly before NotifyFinished disposes it.
                        if(reply.ErrorCode == RenteTia.ErrorCodes.ReplyOKLast)
                        {                        
                            if (_assembly.State == ReplyAssembly.ReplyState.Complete)
                            {
                                // change state to finished
                                _state = ConnectionState.Finished;
                                _bReply = _assembly.Reply;
                                NotifyFinished();
                            }
                            else
                            {
                                Error("last reply received but reply not complete");
                            }
                        }
                    }
                    else
                    {
                        Error("Unexpected Reply in state=" + _state.ToString());
                    }
                }
            }
        }
    }
}
