/*
 * Plays a recorded stream or a live ticker out as Art-Net DMX on its own high-priority thread,
 * sending each packet or frame when its millisecond timestamp comes due. Play and the File setter
 * call Initialize, which opens a reader or a ticker and creates a fresh sender thread. SenderLoop
 * or LiveSourceSenderLoop then spin-waits on the performance counter before each send. Callers
 * start, pause and stop that thread by setting the volatile _state field, which the thread polls,
 * and Stop joins it. SeekTo waits for the _threadPaused handshake and then moves the shared
 * enumerator under Sync. ReachedEndEvent is raised from the sender thread when a pass ends without
 * looping or a given play length is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;

using ZensaTra.Network.ArtNet;
using ZensaTra.Network.RenteTia;
using ZensaTra.StreamingFile;
using ZensaTra.Ticker;

namespace NetworkPlayer
{
    internal sealed class StreamArtNetPlayer
    {
        private StreamingFileReader _reader;
        /// <summary>
        /// Shared by the sender thread and SeekTo; SeekTo moves it only while the thread is parked.
        /// </summary>
        private IEnumerator<StreamingFileDataPacket> _readerData;
        private ArtNet _anet;
        private RenteTia _snet;
        /// <summary>
        /// Read by the sender thread when a pass ends, so a change applies to the next end of the
        /// file.
        /// </summary>
        private volatile bool _playLooped = false;
        private volatile bool _sendSync = false;
        /// <summary>
        /// Timestamp in milliseconds of the packet or frame being sent, counted within the current
        /// pass of the file.
        /// </summary>
        private uint _currentTime;

        private Thread _senderThread;
        private TickerSet _ticker;
        private IEnumerator<TickerFrame> _frameEnum;
        private BitmapToStreamConverter _frameConv;
        /// <summary>
        /// 256 universe buffers of 513 bytes; index 0 is the start code and indexes 1 to 512 hold
        /// the channels.
        /// </summary>
        private byte[][] _sendBuffer;
        /// <summary>
        /// Last used channel of each universe from the ticker patch; 0 marks a universe that is not
        /// sent.
        /// </summary>
        private int[] _sendBufferLastChannels;

        private String _file;

        /// <summary>
        /// 0 means no limit; otherwise playback ends once the total time, counted across loops,
        /// reaches this value.
        /// </summary>
        private uint _givenPlaylength;
        /// <summary>
        /// Sum of the pass lengths already played when looping with a play length, so a limit can
        /// span several passes.
        /// </summary>
        private uint _playtimeOffset;
        /// <summary>
        /// Set by the sender thread under Sync while it is parked in a pause; SeekTo polls it.
        /// </summary>
        private bool _threadPaused;
        /// <summary>
        /// The only start, pause and stop signal to the sender thread, which checks it once per
        /// packet.
        /// </summary>
        private volatile PlayStates _state = PlayStates.Stopped;

        private object Sync = new object();

        public bool PlayLooped { get {
            return _playLooped;
        } set {
            _playLooped = value;
        } }

        public bool SendSync
        {
            get
            {
                return _sendSync;
            }
            set
            {
                _sendSync = value;
            }
        }

        public uint CurrentTime { get {
                // After a looped pass whose last packet was at 59980 ms, with a play length set,
                // 1000 ms into the next pass reads 60980.
                return _currentTime + _playtimeOffset;
        } }

        public String File { get {
            return _file;
        } set {
            _file = value;
            // A running player restarts on the new file and keeps Playing or Paused. The thread is
            // started here directly, because Play on a Paused state would only flip the state and
            // leave the new thread unstarted.
            if (_state != PlayStates.Stopped)
            {
                PlayStates tmp = _state;
                Stop();
                Initialize();
                // Stop leaves the state Stopped, so the old state is restored only after
                // Initialize has built the new thread.
                _state = tmp;
                _senderThread.Start();
            }
        } }

        public bool IsPaused
        {
            get
            {
                return _state == PlayStates.Paused;
            }
        }

        public bool IsStopped
        {
            get
            {
                return _state == PlayStates.Stopped;
            }
        }

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);
        /// <summary>
        /// Counter ticks per second; every loop converts ticks to milliseconds as ticks * 1000 /
        /// PERF_FREQ.
        /// </summary>
        private static readonly long PERF_FREQ;
        static StreamArtNetPlayer()
        {
            long tmp = 0;
            QueryPerformanceFrequency(out tmp);
            PERF_FREQ = tmp;
        }

        private int waitCounter = 0;
        public int lastWaitCount = 0;

        /// <summary>
        /// Fewest spin rounds before a send within the current window of about 1000 ms of stream
        /// time; a low count means packets were reached with little time to spare.
        /// </summary>
        public int minWaitCount = int.MaxValue;
        private uint minWaitLastCycleStart = 0;

        public StreamArtNetPlayer(ArtNet anet, RenteTia snet)
        {
            _anet = anet;
            _snet = snet;
            // Initialize replaces this thread before any start.
            _senderThread = new Thread(new ThreadStart(SenderLoop));
            _sendBuffer = new byte[256][];
            for (int i = 0; i < _sendBuffer.Length; i++)
            {
                _sendBuffer[i] = new byte[513];
            }
            using (Process p = Process.GetCurrentProcess())
	        {
                // The process stays at High priority until Close sets it back to Normal.
                p.PriorityClass = ProcessPriorityClass.High;
	        }
            _senderThread.Priority = ThreadPriority.Highest;
        }

        /// <summary>
        /// Must run before each start. It opens the file, picks the ticker or stream path and
        /// builds a new thread, since a .NET thread cannot be started twice.
        /// </summary>
        private void Initialize()
        {
            _reader = new StreamingFileReader(_file);
            System.Xml.XmlDocument doc = _reader.XMLMetaInformation.GeneratorData;
            // A Hyperlink element in the generator metadata switches playback to frames rendered
            // by the ticker instead of packets read from the file.
            if (doc != null && doc.GetElementsByTagName("Hyperlink").Count > 0)
            {
                //live ticker source!!!
                _ticker = TickerSet.LoadFromMeta(_reader.XMLMetaInformation);
                _frameConv = new BitmapToStreamConverter(_ticker.OutputPatch);
                _sendBufferLastChannels = _ticker.OutputPatch.GetLastChannels();
                _frameEnum = _ticker.GetFrames().GetEnumerator();
                // The ticker supplies every frame, so the file is closed at once and the stop
                // paths find _reader null.
                _reader.Close(); 
                _reader = null;
                _senderThread = new Thread(new ThreadStart(LiveSourceSenderLoop));
            }
            else
            {
                _readerData = _reader.Data.GetEnumerator();
                _senderThread = new Thread(new ThreadStart(SenderLoop));
            }
            _senderThread.Priority = ThreadPriority.Highest;
            _playtimeOffset = 0;
        }

        /// <summary>
        /// Paused resumes by flipping the state; Stopped with a file set starts a new thread;
        /// Playing, or Stopped with no file, does nothing.
        /// </summary>
        public void Play()
        {
            lock (Sync)
            {
                if (_state == PlayStates.Paused)
                {
                    _state = PlayStates.Playing;
                }
                else if (_state == PlayStates.Stopped && _file != null)
                {
                    Initialize();
                    _state = PlayStates.Playing;
                    _senderThread.Start();
                }
            }
        }

        /// <summary>
        /// The sender thread notices the state at its next pause check and parks there.
        /// </summary>
        public void Pause()
        {
            // Only a playing sender thread can pause; a stopped player stays stopped.
            if (_state == PlayStates.Playing)
            {
                _state = PlayStates.Paused;
            }
        }

        /// <summary>
        /// A stopped player is left unchanged.
        /// </summary>
        public void TogglePause()
        {
            if (_state == PlayStates.Paused)
            {
                _state = PlayStates.Playing;
            }
            else if (_state == PlayStates.Playing)
            {
                _state = PlayStates.Paused;
            }
        }

        /// <summary>
        /// Join returns only after the sender thread exits. The spin wait does not check the state,
        /// so this can block for up to the gap before the next packet is due.
        /// </summary>
        public void Stop()
        {
            if (_state != PlayStates.Stopped)
            {
                _state = PlayStates.Stopped;
                try
                {
                    _senderThread.Join();
                }
                finally
                {
                    // The sender thread's own finally normally nulls these first; these checks
                    // release whatever it left behind.
                    if (_readerData != null)
                    {
                        _readerData.Dispose();
                        _readerData = null;
                    }
                    if (_reader != null)
                    {
                        _reader.Close();
                        _reader = null;
                    }
                    if (_frameEnum != null)
                    {
                        _frameEnum.Dispose();
                        _frameEnum = null;
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the sender thread has really parked, then moves the shared enumerator under
        /// the lock so both never touch it at once. A live ticker has no stream to seek in.
        /// </summary>
        public void SeekTo(uint timestamp)
        {
            // Seeking while paused or stopped does nothing. On resume the thread rebases its
            // clock, so the sought packet goes out at once.
            if (_state == PlayStates.Playing && _readerData != null)
            {
                _state = PlayStates.Paused;

                // The thread may instead end on its own (stream end, socket error) and stop.
                while (!_threadPaused && _state != PlayStates.Stopped)
                {
                    Thread.Sleep(10);
                }

                lock (Sync)
                {
                    if (_state == PlayStates.Stopped)
                    {
                        return;
                    }
                    // The enumerator can only move forward, so a target earlier than the current
                    // packet restarts from the first packet.
                    if (_readerData.Current.TimeStamp > timestamp)
                    {
                        _readerData.Reset();
                        _readerData.MoveNext();
                    }
                    // A time past the last packet stops at the last packet.
                    while (_readerData.Current.TimeStamp < timestamp && _readerData.MoveNext())
                    {
                    }
                }

                // The parked thread sees Playing within one 100 ms sleep.
                _state = PlayStates.Playing;
            }
        }

        /// <summary>
        /// Setting the thread to null keeps Stop from joining it again; the process priority raised
        /// in the constructor is restored either way.
        /// </summary>
        public void Close()
        {
            lock (Sync)
            {
                if (_state != PlayStates.Stopped)
                {
                    Stop();
                    _senderThread = null;
                }
                using (Process p = Process.GetCurrentProcess())
                {
                    p.PriorityClass = ProcessPriorityClass.Normal;
                }
            }
        }

        public void SetFile(String file, uint playLength)
        {
            // Stored before File is set, so a restart there already uses the new limit.
            _givenPlaylength = playLength;
            File = file;
        }

        private enum PlayStates
        {
            Playing,
            Paused,
            Stopped
        }

        /// <summary>
        /// Streams packets in timestamp order until stopped, the play length is reached or the file
        /// ends without looping. A SocketException from sending ends the loop quietly, without the
        /// end event.
        /// </summary>
        private void SenderLoop()
        {
            uint lastTime = 0;

            bool lowerEnvelopeReached = false;
            try
            {
                uint id = 0;

                // MoveNext positions on the first packet.
                _readerData.MoveNext();

                long curTime = 0;
                QueryPerformanceCounter(out curTime);
                // startTime is the clock reading in milliseconds at which timestamp 0 is due, plus
                // a 10 ms margin. With the clock at 50000 ms and a first packet at 200, startTime
                // is 49810 and the packet goes out when the clock reaches 50010.
                long startTime = curTime * 1000 / PERF_FREQ - _readerData.Current.TimeStamp + 10;

                while (_state != PlayStates.Stopped && !lowerEnvelopeReached)
                {
                    id = _readerData.Current.IDReversed; //use reverse id for effects
                    _currentTime = _readerData.Current.TimeStamp;
                    waitCounter = 0;
                    // Only a new, later timestamp waits, so packets sharing a timestamp go out
                    // back to back and the sync is sent once per timestamp.
                    if (_currentTime > lastTime)
                    {
                        QueryPerformanceCounter(out curTime);
                        while (curTime * 1000 / PERF_FREQ - startTime < _readerData.Current.TimeStamp)
                        {
                            Thread.SpinWait(1000);
                            waitCounter++;
                            QueryPerformanceCounter(out curTime);
                        }
                        // A packet more than 1000 ms from the window start opens a new window. A
                        // jump backwards wraps the unsigned difference to a large value and opens
                        // one too.
                        if (Math.Abs((long)(_readerData.Current.TimeStamp - minWaitLastCycleStart)) > 1000)
                        {
                            minWaitCount = waitCounter;
                            minWaitLastCycleStart = _readerData.Current.TimeStamp;
                        }
                        else
                        {
                            minWaitCount = Math.Min(minWaitCount, waitCounter);
                        }

                        if (_sendSync)
                        {
                            // Sent after the wait and before the first packet of the new
                            // timestamp.
                            _snet.BroadcastSync();
                        }
                    }
                    _anet.SendArtDMX(id, _readerData.Current.Data);

                    // The packet that reaches the limit is still sent before the loop ends.
                    if (_givenPlaylength > 0 && _currentTime + _playtimeOffset >= _givenPlaylength)
                    {
                        lowerEnvelopeReached = true;
                    }

                    if (!_readerData.MoveNext())
                    {
                        if (_playLooped)
                        {
                            if (_givenPlaylength > 0)
                            {
                               // The last packet's timestamp stands in as the pass length, so
                               // CurrentTime keeps counting up across passes.
                               _playtimeOffset += _currentTime;
                            }
                            _readerData.Reset();
                            _readerData.MoveNext();
                            // curTime is the reading from the last wait and the 10 ms margin is
                            // dropped, so the first packet of the new pass is due at once.
                            startTime = curTime * 1000 / PERF_FREQ - _readerData.Current.TimeStamp;
                        }
                        else
                        {
                            lowerEnvelopeReached = true;
                        }
                    }
                    // The thread parks only when the next packet is more than 5 ms away; nearer
                    // packets are still sent after a pause request.
                    if (_state == PlayStates.Paused && _readerData.Current.TimeStamp - (curTime * 1000 / PERF_FREQ - startTime) > 5)
                    {
                        lock (Sync)
                        {
                            // Taking Sync here keeps the flag from changing while SeekTo holds the
                            // lock.
                            _threadPaused = true;
                        }
                        while (_state == PlayStates.Paused)
                        {
                            Thread.Sleep(100);
                        }
                        lock (Sync)
                        {
                            _threadPaused = false;
                        }
                        QueryPerformanceCounter(out curTime);
                        // Rebasing the clock on the current packet makes it due at once after a
                        // resume, with no burst of catch-up packets.
                        startTime = curTime * 1000 / PERF_FREQ - _readerData.Current.TimeStamp;
                    }

                    // SenderLoop compares against this to tell whether the next packet starts a
                    // new timestamp.
                    lastTime = _currentTime;
                }
            }
            catch (SocketException) { }
            finally
            {
                // Marks the player stopped and releases the file itself, so ending on its own
                // needs no Stop call.
                _state = PlayStates.Stopped;
                _playtimeOffset = 0;
                try
                {
                    _readerData.Dispose();
                }
                finally
                {
                    _readerData = null;
                }
                try
                {
                    _reader.Close();
                }
                finally
                {
                    _reader = null;
                }
            }

            // Raised only for the play length or the end of a file that does not loop; not after
            // Stop or a socket error.
            if (lowerEnvelopeReached)
            {
                NotifyEnd();
            }
        }

        /// <summary>
        /// Same timing, looping and pause scheme as SenderLoop, but it renders ticker frames into
        /// _sendBuffer and waits before every frame, as each frame has its own time.
        /// </summary>
        private void LiveSourceSenderLoop()
        {
            bool lowerEnvelopeReached = false;
            try
            {
                _frameEnum.MoveNext();

                long curTime = 0;
                QueryPerformanceCounter(out curTime);
                // FrameTime carries fractions of a millisecond, so the start is rounded to whole
                // milliseconds, with the same 10 ms margin.
                long startTime = (long)Math.Round(curTime * 1000 / PERF_FREQ - _frameEnum.Current.FrameTime + 10d);

                while (_state != PlayStates.Stopped && !lowerEnvelopeReached)
                {
                    // The frame bitmap is written into the universe buffers through the ticker's
                    // output patch.
                    _frameConv.FillFrameBuffer(_sendBuffer, _frameEnum.Current.FrameBitmap);
                    // Rounded so CurrentTime reports whole milliseconds.
                    _currentTime = (uint)Math.Round(_frameEnum.Current.FrameTime);

                    waitCounter = 0;
                    QueryPerformanceCounter(out curTime);
                    while (curTime * 1000 / PERF_FREQ - startTime < _frameEnum.Current.FrameTime)
                    {
                        Thread.SpinWait(1000);
                        waitCounter++;
                        QueryPerformanceCounter(out curTime);
                    }
                    if (Math.Abs((_frameEnum.Current.FrameTime - minWaitLastCycleStart)) > 1000)
                    {
                        minWaitCount = waitCounter;
                        minWaitLastCycleStart = (uint)_frameEnum.Current.FrameTime;
                    }
                    else
                    {
                        minWaitCount = Math.Min(minWaitCount, waitCounter);
                    }

                    // A constant chooses between broadcasting and addressed sends for all frames.
                    if (NetworkPlayerConstants.BROADCAST)
                    {
                        for (int i = 0; i < _sendBufferLastChannels.Length; i++)
                        {
                            // Universes without channels are skipped; channels 1 to the last one are
                            // sent, index 0 (the start code) is not.
                            if (_sendBufferLastChannels[i] > 0) //ignore empty universes
                            {
                                _anet.BroadcastArtDMX((ushort)i, _sendBuffer[i], 1, _sendBufferLastChannels[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < _sendBufferLastChannels.Length; i++)
                        {
                            if (_sendBufferLastChannels[i] > 0) //ignore empty universes
                            {
                                // Passes the last channel plus one as the count, where the
                                // broadcast call above gets a start index of 1 and the last
                                // channel.
                                _anet.SendArtDMX((uint)i, _sendBuffer[i], _sendBufferLastChannels[i] + 1);
                            }
                        }
                    }

                    if (_givenPlaylength > 0 && _currentTime + _playtimeOffset >= _givenPlaylength)
                    {
                        lowerEnvelopeReached = true;
                    }

                    if (!_frameEnum.MoveNext())
                    {
                        if (_playLooped)
                        {
                            if (_givenPlaylength > 0)
                            {
                                _playtimeOffset += _currentTime;
                            }
                            // Ticker frames are restarted by asking the ticker for a new sequence,
                            // not with Reset.
                            _frameEnum.Dispose();
                            _frameEnum = _ticker.GetFrames().GetEnumerator();
                            _frameEnum.MoveNext();
                            startTime = (long)(curTime * 1000 / PERF_FREQ - _frameEnum.Current.FrameTime);
                        }
                        else
                        {
                            lowerEnvelopeReached = true;
                        }
                    }
                    if (_state == PlayStates.Paused && _frameEnum.Current.FrameTime - (curTime * 1000 / PERF_FREQ - startTime) > 5)
                    {
                        lock (Sync)
                        {
                            _threadPaused = true;
                        }
                        while (_state == PlayStates.Paused)
                        {
                            Thread.Sleep(100);
                        }
                        lock (Sync)
                        {
                            _threadPaused = false;
                        }
                        QueryPerformanceCounter(out curTime);
                        // Rebased on the current frame so it is due right after the resume.
                        startTime = (long)(curTime * 1000 / PERF_FREQ - _frameEnum.Current.FrameTime);
                    }
                }
            }
            catch (SocketException) { }
            finally
            {
                // The reader was already closed in Initialize, so only the frame sequence is
                // released here.
                _state = PlayStates.Stopped;
                _playtimeOffset = 0;
                try
                {
                    _frameEnum.Dispose();
                }
                finally
                {
                    _frameEnum = null;
                }
            }

            if (lowerEnvelopeReached)
            {
                NotifyEnd();
            }
        }

        public event EventHandler ReachedEndEvent;
        /// <summary>
        /// Runs on the sender thread after the player is already Stopped, so handlers can start the
        /// next file.
        /// </summary>
        private void NotifyEnd()
        {
            if (ReachedEndEvent != null)
            {
                ReachedEndEvent(this, null);
            }
        }
    }
}
