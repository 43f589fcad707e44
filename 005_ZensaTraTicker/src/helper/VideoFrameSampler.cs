/*
 * Decodes a video file through a DirectShow graph with no reference clock (source, RGB24 sample
 * grabber, null renderer) and hands out frames on demand. RequestSample, on the caller's thread,
 * and BufferCB, on the streaming thread, take turns through two auto-reset events. A request sets
 * the wanted time and wakes the callback, which skips earlier frames and draws the first match,
 * scaled, offset and faded, onto one shared bitmap over a background fill. A separate thread
 * watches graph events and rewinds when playback completes, adding the elapsed time to an offset
 * so times keep rising across loops. Frames flow only after Start.
 */
using System;
using System.Linq;
using DirectShowLib;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZensaTra.Ticker.helper
{
    public class VideoFrameSampler : ISampleGrabberCB, IDisposable
    {
        #region members

        /// <summary>
        /// RequestSample sets _evWaitForRequest, and Stop and Dispose also set it to release the
        /// callback. BufferCB sets _evWaitForSample once the shared bitmap holds the requested
        /// frame.
        /// </summary>
        private AutoResetEvent _evWaitForRequest = new AutoResetEvent(false);
        private AutoResetEvent _evWaitForSample = new AutoResetEvent(false);
        /// <summary>
        /// A value of -1 means no request has been made yet; BufferCB blocks before its first
        /// comparison until one arrives.
        /// </summary>
        private double _nextSampleTime = -1;
        private ManualResetEvent _mre;
        private Thread _eventThread;
        private bool _running = false;

        private IFilterGraph2 _filterGraph = null;
        private IMediaControl _mediaCtrl = null;
        private IMediaEvent _mediaEvent = null;
        private int _videoWidth = 0;
        private int _videoHeight = 0;
        private int _stride = 0;

        /// <summary>
        /// _lastTime is the latest sample time, in seconds, within the current pass. _timeOffset is
        /// the summed length of earlier passes.
        /// </summary>
        private double _lastTime = 0.0;
        private double _timeOffset = 0.0;

        private Rectangle _dstRectBG;
        private Rectangle _dstRectVid;
        private Rectangle _srcRect;

        private SolidBrush _bgBrush;
        private ImageAttributes _imgAtts;

        /// <summary>
        /// This one bitmap is redrawn for every request and returned each time, and it is disposed
        /// together with the sampler.
        /// </summary>
        private Bitmap _returnBmp;

        #endregion

        public Size VideoDimensions { get { return new Size(_videoWidth, _videoHeight); } }

        /// <summary>
        /// The graph is built first because the layout below needs the video size; a failure while
        /// building it disposes whatever was created and rethrows.
        /// </summary>
        public VideoFrameSampler(String srcFile, int width, int height,
            byte intensity, double scaleX, double scaleY, int offsetX, int offsetY, Color bgCol)
        {
            _bgBrush = new SolidBrush(bgCol);

            IntPtr geh; int hr;

            Thread t;

            try
            {
                SetupGraph(srcFile);

                // get handle for event wait-thread
                hr = _mediaEvent.GetEventHandle(out geh);
                DsError.ThrowExceptionForHR(hr);
                // Wraps the graph's event handle so the wait thread can wake on media events; the
                // handle stays the graph's, which closes it.
                _mre = new ManualResetEvent(false);
                _mre.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(geh, false);
                // create the thread and run it
                t = _eventThread = new Thread(new ThreadStart(this.EventWait));
                t.Name = "Event Thread";
                // _running is set before the thread starts, so its loop condition holds from the
                // first pass.
                _running = true;
                t.Start();
            }
            catch
            {
                Dispose();
                throw;
            }

            _returnBmp = new System.Drawing.Bitmap(width, height);

            // The scaled video is centred in the output before the offsets are applied. Example:
            // 320-wide video at scaleX 2.0 becomes 640 wide; into a 500-wide output that gives
            // (640-500)/2 = 70, so dstX = offsetX - 70.
            int dstX = offsetX - ((int)Math.Round(_videoWidth * scaleX) - width) / 2;
            int dstY = offsetY - ((int)Math.Round(_videoHeight * scaleY) - height) / 2;

            _dstRectVid = new Rectangle(dstX, dstY, (int)Math.Round(scaleX * _videoWidth), (int)Math.Round(scaleY * _videoHeight));
            _dstRectBG = new Rectangle(0, 0, width, height);

            _srcRect = new Rectangle(0, 0, _videoWidth, _videoHeight);

            ColorMatrix mat = new ColorMatrix();
            mat.Matrix00 = 1.0f;
            mat.Matrix11 = 1.0f;
            mat.Matrix22 = 1.0f;
            // Intensity is a percentage of opacity: 100 draws the video opaque, and 50 blends it
            // half and half with the background colour.
            mat.Matrix33 = intensity / 100.0f;
            _imgAtts = new ImageAttributes();
            _imgAtts.SetColorMatrix(mat);
        }

        public void Dispose()
        {
            // The event thread ends before the graph it polls is released.
            _running = false;
            // Setting both events wakes a callback waiting for a request and the event thread
            // waiting on the graph handle, so neither stays blocked.
            _evWaitForRequest.Set();
            if (_mre != null)
            {
                _mre.Set();
            }
            if (_eventThread != null)
            {
                _eventThread.Join();
            }
            CloseInterfaces();
            if (_mre != null)
            {
                _mre.Close();
            }
            _bgBrush.Dispose();
            if (_imgAtts != null)
            {
                _imgAtts.Dispose();
            }
            if (_returnBmp != null)
            {
                _returnBmp.Dispose();
            }
        }

        /// <summary>
        /// The finalizer only stops and releases the graph. CloseInterfaces skips fields that
        /// Dispose has already cleared.
        /// </summary>
        ~VideoFrameSampler()
        {
            CloseInterfaces();
        }

        #region contruction helpers

        /// <summary>
        /// Builds the chain source, sample grabber, null renderer; the null renderer discards each
        /// frame after the callback has seen it. The local filter references are released in
        /// finally because the graph holds its own references to filters added to it.
        /// </summary>
        private void SetupGraph(String fileName)
        {
            ISampleGrabber sampGrabber = null;
            IBaseFilter baseGrabFlt = null;
            IBaseFilter sourceFilter = null;
            IBaseFilter nullRenderer = null;

            _filterGraph = new FilterGraph() as IFilterGraph2; ;
            _mediaCtrl = _filterGraph as IMediaControl;
            _mediaEvent = _filterGraph as IMediaEvent;
            IMediaFilter mediaFilt = _filterGraph as IMediaFilter;

            try
            {
                int hr;

                // Add the source filter
                hr = _filterGraph.AddSourceFilter(fileName, "File Filter", out sourceFilter);
                DsError.ThrowExceptionForHR(hr);

                // Create the sample grabber feeder
                sampGrabber = new SampleGrabber() as ISampleGrabber;
                baseGrabFlt = sampGrabber as IBaseFilter;
                ConfigureSampleGrabber(sampGrabber);

                // Add the sample grabber to the graph
                hr = _filterGraph.AddFilter(baseGrabFlt, "Sample Grabber");
                DsError.ThrowExceptionForHR(hr);


                // Tries the source's output pins in order and takes the first whose first media
                // type is video or stream. For example, with an audio pin at 0 and video at 1, the
                // loop stops at the video pin with i at 2.
                int i = 0;
                IPin videoPin;
                do
                {
                    videoPin = DsFindPin.ByDirection(sourceFilter, PinDirection.Output, i++);
                } while (videoPin != null && !IsVideo(videoPin));
                if (videoPin == null)
                    throw new Exception("Could not find a video pin. Does the file contain video?");

                IPin enter = DsFindPin.ByDirection(baseGrabFlt, PinDirection.Input, 0);

                // Connect can insert decoders between the source and the grabber so that the RGB24
                // type required by the grabber can be met.
                hr = _filterGraph.Connect(videoPin, enter);
                DsError.ThrowExceptionForHR(hr);


                // Add the null renderer
                nullRenderer = new NullRenderer() as IBaseFilter;
                hr = _filterGraph.AddFilter(nullRenderer, "Null Renderer");
                DsError.ThrowExceptionForHR(hr);

                ////connect sample grabber and null renderer
                videoPin = DsFindPin.ByDirection(baseGrabFlt, PinDirection.Output, 0);
                enter = DsFindPin.ByDirection(nullRenderer, PinDirection.Input, 0);

                hr = _filterGraph.Connect(videoPin, enter);
                DsError.ThrowExceptionForHR(hr);

                // go as fast as possible
                hr = mediaFilt.SetSyncSource(null);
                DsError.ThrowExceptionForHR(hr);

                // Read and cache the image sizes
                SaveSizeInfo(sampGrabber);
            }
            finally
            {
                if (sourceFilter != null)
                {
                    Marshal.ReleaseComObject(sourceFilter);
                    sourceFilter = null;
                }
                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber);
                    sampGrabber = null;
                }
                if (nullRenderer != null)
                {
                    Marshal.ReleaseComObject(nullRenderer);
                    nullRenderer = null;
                }

            }
        }

        /// <summary>
        /// Only the pin's first enumerated media type is checked.
        /// </summary>
        private bool IsVideo(IPin pPin)
        {
            int hr;
            bool ret = false;

            AMMediaType[] ammta = new AMMediaType[1];
            IEnumMediaTypes mediaEnum;

            hr = pPin.EnumMediaTypes(out mediaEnum);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                hr = mediaEnum.Next(1, ammta, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                ret = (ammta[0].majorType == MediaType.Video || ammta[0].majorType == MediaType.Stream);
            }
            finally
            {
                Marshal.ReleaseComObject(mediaEnum);
            }
            DsUtils.FreeAMMediaType(ammta[0]);
            return ret;
        }

        /// <summary>
        /// Only the major type, subtype and format type are set, so RGB24 video of any size is
        /// accepted. Callback mode 1 makes the grabber call BufferCB with the raw buffer rather
        /// than SampleCB.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber grabber)
        {
            AMMediaType media = new AMMediaType();

            // Set the media type to Video/RBG24
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            int hr = grabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber
            hr = grabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        private void SaveSizeInfo(ISampleGrabber grabber)
        {
            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            int hr = grabber.GetConnectedMediaType(media);

            DsError.ThrowExceptionForHR(hr);

            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            _videoWidth = videoInfoHeader.BmiHeader.Width;
            _videoHeight = videoInfoHeader.BmiHeader.Height;
            // DIB rows are padded to a multiple of 4 bytes, e.g. width 101 at 24 bits gives 303
            // bytes padded to 304.
            _stride = (_videoWidth * videoInfoHeader.BmiHeader.BitCount + 31) / 32 * 4;

            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        #endregion

        /// <summary>
        /// Errors from Stop are swallowed so the graph is still released during teardown.
        /// _mediaCtrl and _mediaEvent are casts of the same graph object, so only the graph is
        /// released.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (_mediaCtrl != null)
                {
                    _mediaCtrl.Stop();
                    _mediaCtrl = null;
                }
            }
            catch { /* Ignore */ }

            if (_filterGraph != null)
            {
                Marshal.ReleaseComObject(_filterGraph);
                _filterGraph = null;
            }

            GC.Collect();
        }

        public void Start()
        {
            int hr = _mediaCtrl.Run();
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Clears _running and wakes both waiters before stopping the graph, so a callback waiting
        /// for a request is released and the event loop ends after its current pass.
        /// </summary>
        public void Stop()
        {
            this._running = false;
            _evWaitForRequest.Set();
            _mre.Set();

            int hr = _mediaCtrl.Stop();
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Runs on the event thread when playback completes. For a 10 s clip, _timeOffset becomes
        /// just under 10, so a request at 12000 ms is met by the sample at about 2 s into the
        /// second pass.
        /// </summary>
        private void Rewind()
        {
            _timeOffset += _lastTime;
            IMediaPosition mediaPos = _filterGraph as IMediaPosition;
            mediaPos.put_CurrentPosition(0.0d);
        }

        /// <summary>
        /// Blocks the caller until BufferCB has drawn a frame at or after the given time, in
        /// milliseconds counted across loops. Earlier frames are skipped, so a request earlier than
        /// the last match is answered by the next frame delivered.
        /// </summary>
        public Bitmap RequestSample(double milliseconds)
        {
            _nextSampleTime = milliseconds;
            _evWaitForRequest.Set();
            _evWaitForSample.WaitOne();

            return _returnBmp;
        }

        /// <param name="SampleTime">Starting time of the sample, in seconds.</param>
        /// <param name="pBuffer">Pointer to the IMediaSample interface that
        /// contains the media sample data.</param>
        /// <param name="BufferLen">Length of the data contained in the sample, in bytes.</param>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Before the first request, the streaming thread waits here so that the first
            // comparison uses a real request time rather than -1.
            if (_nextSampleTime < 0)
                _evWaitForRequest.WaitOne();
            
            // SampleTime is in seconds within the current pass; adding the loop offset and
            // converting to milliseconds makes it comparable with the request. A frame that falls
            // short returns without drawing, and the graph moves on.
            if ((SampleTime + _timeOffset) * 1000.0 >= _nextSampleTime)
            {
                // HACK: the sign of the stride argument decides which way 
                // the underlying bitmap is flipped, this is really helpful!
                Bitmap b = new Bitmap(_videoWidth, _videoHeight, -_stride, PixelFormat.Format24bppRgb, IntPtr.Add(pBuffer, BufferLen - _stride));
                using (Graphics g = Graphics.FromImage(_returnBmp))
                {
                    // The background is filled first because the scaled video may not cover the
                    // whole output; the alpha in _imgAtts blends the video over this fill.
                    g.FillRectangle(_bgBrush, _dstRectBG);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.DrawImage(b, _dstRectVid, _srcRect.X, _srcRect.Y, _srcRect.Width, _srcRect.Height, GraphicsUnit.Pixel, _imgAtts);
                }
                // Signals the waiting caller, then holds the streaming thread until the next
                // request, so the shared bitmap is not redrawn in between.
                _evWaitForSample.Set();
                _evWaitForRequest.WaitOne();
            }

            // This is recorded for every frame, matched or not, so that Rewind sees the last time
            // of the finished pass.
            _lastTime = SampleTime;

            return 0;
        }

        /// <summary>
        /// With callback mode 1 the grabber calls BufferCB instead; this only releases the sample.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Waits on the graph's event handle for up to a second, then drains every queued event
        /// with a zero timeout; GetEvent returns a failure code once the queue is empty. A
        /// completion event triggers Rewind, so the clip loops. _running is checked after each
        /// pass, so Stop or Dispose ends the loop within one wait.
        /// </summary>
        private void EventWait()
        {
            EventCode code;
            IntPtr p1, p2;
            int hr;

            do
            {
                _mre.WaitOne(1000, true);

                while ((hr = _mediaEvent.GetEvent(out code, out p1, out p2, 0)) >= 0)
                {
                    if (code == EventCode.Complete)
                    {
                        Rewind();
                    }

                    hr = _mediaEvent.FreeEventParams(code, p1, p2);
                    DsError.ThrowExceptionForHR(hr);
                }
            } while (_running);
        }

    }
}
