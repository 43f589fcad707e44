/*
 * Models one ticker: a text block that is moved by an in effect, a hold effect and an out effect
 * in turn, shown over a background of solid colour, image or video. UpdateTimes keeps the in,
 * hold, out and total durations consistent after any effect or duration change, unless
 * BlockTimeUpdate is set, as it is while loading. GetFrames lazily draws each effect step over the
 * background and yields the results as TickerFrame objects. SaveAsStreamingFile does the same
 * drawing but writes every frame through a converter built from the output patch, into a file
 * whose metadata is the XML from GetXmlDefintion. LoadFromMeta reads that XML back, checks the
 * generator name and version, vets the text markup before loading it, and ends with a single time
 * update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZensaTra.Patch;
using ZensaTra.Ticker.Effects;
using ZensaTra.Ticker.Fonts;
using System.Windows.Documents;
using System.Xml;
using System.IO;
using ZensaTra.StreamingFile;
using System.Windows;
using System.Windows.Markup;
using ZensaTra.Ticker.live;
using fastJSON;
using System.Windows.Media;
using ZensaTra.Ticker.helper;

namespace ZensaTra.Ticker
{
    /// <summary>
    /// Setters raise PropertyChanged by property name for data binding, and several of them first
    /// recompute the times or rebuild the background image.
    /// </summary>
    public class TickerSet : INotifyPropertyChanged
    {
        /// <summary>
        /// LoadFromMeta rejects metadata whose generator version is below this.
        /// </summary>
        private const int TICKER_MIN_VERSION = 980;
        /// <summary>
        /// CreateStreamMeta writes this as the generator version into every saved stream.
        /// </summary>
        private const int TICKER_CURRENT_VERSION = 1200;
        /// <summary>
        /// Stamped into the metadata on save; on load it must match exactly, or the file is
        /// rejected.
        /// </summary>
        private const String TICKER_GENERATOR_NAME = "QuickTicker";

        InTickerFX _inFX;
        HoldTickerFX _holdFX;
        /// <summary>
        /// Hold duration in seconds; the hold effect receives it as whole milliseconds.
        /// </summary>
        double _holdTime;
        OutTickerFX _outFX;
        /// <summary>
        /// In, hold and out durations and the total are all in seconds; UpdateTimes converts them
        /// to milliseconds for the effects.
        /// </summary>
        double _inTime = 5;
        /// <summary>
        /// Keeps the hold time while the hold effect is "Off". It starts at 2, so the first switch
        /// away from the default "Off" hold gives a 2 second hold.
        /// </summary>
        double _tmpHoldTime = 2;
        private double _outTime = 5;
        /// <summary>
        /// When true, UpdateTimes divides time between in and out in proportion to their step
        /// counts; it is forced to false whenever either effect is "Off".
        /// </summary>
        private bool _linkInOutSpeed = true;
        /// <summary>
        /// After UpdateTimes this equals in + hold + out.
        /// </summary>
        private double _total = 10;
        private TickerText _text;
        /// <summary>
        /// The WPF colour is the one bound and saved; its setter keeps the GDI+ copy below in step
        /// for drawing.
        /// </summary>
        private System.Windows.Media.Color _bgColorWpf = System.Windows.Media.Colors.Black;
        private System.Drawing.Color _bgColor = System.Drawing.Color.Black;
        private BackgroundSources _bgSource = BackgroundSources.SolidColor;
        private string _imagePath = "";
        private string _videoPath = "";
        /// <summary>
        /// Percentage used as the alpha factor when the background image is drawn: 100 keeps its
        /// alpha, 50 halves it.
        /// </summary>
        private byte _intensity = 100;
        private double _scaleX = 1;
        private double _scaleY = 1;
        /// <summary>
        /// Image as loaded from ImagePath; never drawn directly.
        /// </summary>
        private Image _originalBackgroundImage = null;
        /// <summary>
        /// Scaled, offset and faded copy at the text resolution, rebuilt by UpdateBackground after
        /// each background setting changes.
        /// </summary>
        private Image _backgroundImage = null;
        private int _offsetX = 0;
        private int _offsetY = 0;
        /// <summary>
        /// Set when the text holds a live field of fixed width; GetFrames then re-renders the text
        /// bitmap between frames.
        /// </summary>
        volatile bool _isRealLive = false;
        /// <summary>
        /// Output target for saving; when null, SaveAsStreamingFile writes metadata only.
        /// </summary>
        OutputPatch _patch = null;

        /// <summary>
        /// Saved by name through Enum.GetName and read back with Enum.Parse, so renaming a member
        /// makes existing files unreadable.
        /// </summary>
        public enum BackgroundSources
        {
            SolidColor = 0, Image, Video
        }

        /// <summary>
        /// Creates an empty text and the default effects by name: run-in from the left, no hold,
        /// run-out to the left.
        /// </summary>
        public TickerSet()
        {
            _text = new TickerText();
            // Each text change reruns UpdateTimes with keepTotal true, so the total stays put and
            // in and out times are redistributed.
            _text.PropertyChanged += delegate(Object sender, PropertyChangedEventArgs eArgs) { UpdateTimes(true); FirePropertyChanged("TickerText"); };
            _inFX = (InTickerFX)TickerEffects.CreateInEffectInstance("Run-In - Left", this);
            _holdFX = (HoldTickerFX)TickerEffects.CreateHoldEffectInstance("Off", this);
            _outFX = (OutTickerFX)TickerEffects.CreateOutEffectInstance("Run-Out - Left", this);

        }

        /// <summary>
        /// While true, UpdateTimes returns at once, so LoadFromMeta can set effects and durations
        /// one after another without each setter reshaping the others.
        /// </summary>
        volatile bool _blockTimeUpdate = false;
        public bool BlockTimeUpdate { get { return this._blockTimeUpdate; } set { this._blockTimeUpdate = value; } }


        /// <summary>
        /// A new in effect keeps the total and redistributes the time around it.
        /// </summary>
        public InTickerFX InFX { get { return _inFX; } set { _inFX = value; UpdateTimes(true); FirePropertyChanged("InFX"); } }
        
        /// <summary>
        /// Recomputes with keepTotal false, so the total follows the new in time; the change events
        /// come from UpdateTimes and are skipped while updates are blocked.
        /// </summary>
        public double InFXDuration { get { return _inTime; } set { _inTime = value; UpdateTimes(false); } }
        
        public HoldTickerFX HoldFX { 
            get { return _holdFX; } 
            set { 
                // Switching to "Off" stashes the current hold time and sets it to zero; switching
                // from "Off" to a real effect restores the stash. Example: hold 3 s, set "Off"
                // gives 0 s, set another effect gives 3 s again. Switching between two real
                // effects keeps the hold time.
                if (value.Name.Equals("Off")){
                    _tmpHoldTime=_holdTime;
                    _holdTime = 0;
                }else if (_holdFX.Name.Equals("Off")){
                    _holdTime = _tmpHoldTime;
                }
                // The effect's duration is the hold time in milliseconds, truncated by the cast:
                // 2.5 s becomes 2500. The total then grows or shrinks to match.
                _holdFX = value; _holdFX.TimeDuration = (int)(_holdTime * 1000); UpdateTimes(false); FirePropertyChanged("HoldFX"); FirePropertyChanged("HoldFXDuration");
            } 
        }       
        /// <summary>
        /// Also pushes the new value to the effect even when it is "Off", and lets the total follow
        /// the new hold time.
        /// </summary>
        public double HoldFXDuration { get { return _holdTime; } set { _holdTime = value; _holdFX.TimeDuration = (int)(value * 1000); UpdateTimes(false); FirePropertyChanged("HoldFXDuration"); } }
        
        /// <summary>
        /// Like InFX: the total is kept and in and out are redistributed.
        /// </summary>
        public OutTickerFX OutFX { get { return _outFX; } set { _outFX = value; UpdateTimes(true); FirePropertyChanged("OutFX"); } }
        
        public double OutFXDuration { get { return _outTime; } set { _outTime = value; UpdateTimes(false); } }
        
        /// <summary>
        /// The event for the flag fires before UpdateTimes, which may turn linking off again when
        /// an effect is "Off" and then fires it a second time.
        /// </summary>
        public bool AreInOutSpeedLinked { get { return _linkInOutSpeed; } set { _linkInOutSpeed = value; FirePropertyChanged("AreInOutSpeedLinked"); UpdateTimes(false); } }
        
        /// <summary>
        /// Hold is kept fixed and the rest of the new total is divided between in and out.
        /// </summary>
        public double TotalTime { get { return _total; } set { this._total = value; this.UpdateTimes(true); } }

        /// <summary>
        /// Assigning a new text object raises no event and runs no time update.
        /// </summary>
        public TickerText Text { get { return _text; } set { _text = value; } }

        /// <summary>
        /// Only stores and notifies; the source is consulted when frames are drawn and when the XML
        /// is written.
        /// </summary>
        public BackgroundSources BackgroundSource { get { return _bgSource; } set { _bgSource = value; FirePropertyChanged("BackgroundSource"); } }

        /// <summary>
        /// Copies all four channels, alpha included, into the GDI+ colour used for drawing.
        /// </summary>
        public System.Windows.Media.Color BackgroundColorWpf { get { return _bgColorWpf; } set { _bgColorWpf = value; _bgColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B); FirePropertyChanged("BackgroundColorWpf"); } }

        public System.Drawing.Color BackgroundColor { get { return _bgColor; } private set { _bgColor = value; } }

        /// <summary>
        /// Loading an image resets the scale so it stretches to the text resolution and resets both
        /// offsets, so Text.Resolution must already be set; LoadFromMeta sets it first.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;

                try
                {
                    Image img = Image.FromFile(_imagePath);
                    // Example: a 960x540 image on a 1920x1080 ticker gives ScaleX 2 and ScaleY 2;
                    // the two factors differ when the aspect ratios differ.
                    _scaleX = (double)Text.Resolution.Width / (double)img.Width;
                    _scaleY = (double)Text.Resolution.Height / (double)img.Height;
                    _offsetX = 0;
                    _offsetY = 0;

                    _originalBackgroundImage = img;
                }
                catch
                {
                    // Any load failure is swallowed: the path becomes empty and both images are
                    // dropped, so no background image is drawn.
                    _imagePath = "";
                    _originalBackgroundImage = null;
                    _backgroundImage = null;
                }
                // The scaled copy is rebuilt, or cleared, before listeners hear of the new path
                // and the reset scale and offsets.
                UpdateBackground();
                FirePropertyChanged("ImagePath");
                FirePropertyChanged("ScaleX");
                FirePropertyChanged("ScaleY");
                FirePropertyChanged("OffsetX");
                FirePropertyChanged("OffsetY");
            }
        }
        /// <summary>
        /// Null when no image is loaded; otherwise already at text resolution.
        /// </summary>
        public Image BackgroundImage { get { return _backgroundImage; } }

        /// <summary>
        /// Only stored; the file is opened by VideoFrameSampler when frames are produced.
        /// </summary>
        public string VideoPath { get { return _videoPath; } set { _videoPath = value; FirePropertyChanged("VideoPath"); } }
        /// <summary>
        /// This setter and the four below each rebuild the scaled background at once, so setting
        /// several in a row redraws the image each time.
        /// </summary>
        public byte Intensity { get { return _intensity; } set { _intensity = value; UpdateBackground(); FirePropertyChanged("Intensity"); } }
        public double ScaleX { get { return _scaleX; } set { _scaleX = value; UpdateBackground(); FirePropertyChanged("ScaleX"); } }
        public double ScaleY { get { return _scaleY; } set { _scaleY = value; UpdateBackground(); FirePropertyChanged("ScaleY"); } }
        public int OffsetX { get { return _offsetX; } set { _offsetX = value; UpdateBackground(); FirePropertyChanged("OffsetX"); } }
        public int OffsetY { get { return _offsetY; } set { _offsetY = value; UpdateBackground(); FirePropertyChanged("OffsetY"); } }



        /// <summary>
        /// Total steps over the three phases.
        /// </summary>
        public int FrameCount { get { return _inFX.FrameCount + _holdFX.FrameCount + _outFX.FrameCount; } }

        /// <summary>
        /// Set by LoadFromMeta from the hyperlink tags and by UpdateRealLive from a document.
        /// </summary>
        public bool IsRealLive { get { return _isRealLive; } }

        /// <summary>
        /// Changing the patch raises no event; the patch is also written into the XML metadata.
        /// </summary>
        public OutputPatch OutputPatch { get { return this._patch; } set { this._patch = value; } }

        /// <summary>
        /// With keepTotal true, the total is fixed: hold is subtracted and the rest divided between
        /// in and out. With keepTotal false, the in (and, unlinked, the out) time is kept and the
        /// total is summed from the parts. It ends by pushing millisecond durations to the in and
        /// out effects and raising the change events.
        /// </summary>
        public void UpdateTimes(bool keepTotal)
        {
            if (BlockTimeUpdate == true)
            {
                return;
            }

            // An "Off" effect takes no time and ends linking, since no step ratio can be formed
            // with it.
            if (_inFX.Name.Equals("Off")){
                _linkInOutSpeed = false;
                _inTime = 0; 
            }

            if (_outFX.Name.Equals("Off")){ 
                _linkInOutSpeed = false; 
                _outTime = 0; 
            }

            if (_linkInOutSpeed)
            {
                if (keepTotal)
                {
                    double remaining = TotalTime; remaining -= _holdTime;
                    // Time is divided by step count. Example: total 10, hold 2, in 30 steps, out
                    // 10 steps gives remaining 8, in 6 and out 2.
                    _inTime = (_inFX.StepCount * remaining) / (_inFX.StepCount + _outFX.StepCount);
                    _outTime = remaining - _inTime;
                }
                else
                {
                    // The in time leads and out follows the step ratio. Example: in 6 s, in 30
                    // steps, out 10 steps gives out 2 s and total 6 + hold + 2.
                    _outTime = (_outFX.StepCount * _inTime) / _inFX.StepCount;
                    _total = _inTime + _holdTime + _outTime;
                }
            }
            else
            {
                if (keepTotal)
                {
                    double remaining = _total; remaining -= _holdTime;
                    // With both times at zero there is no ratio to keep, so the remainder is
                    // halved instead of dividing by zero.
                    if ((_inTime + _outTime) == 0)
                    {
                        _inTime = remaining * 0.5;
                        _outTime = remaining - _inTime;
                    }
                    else
                    {
                        // The current in:out ratio is kept. Example: total 12, hold 2, in 3, out 1
                        // gives remaining 10, in 7.5 and out 2.5. With the in effect "Off" its
                        // time is 0, so out gets the whole remainder.
                        _inTime = (_inTime * remaining) / (_inTime + _outTime);
                        _outTime = remaining - _inTime;
                    }
                }
                else
                {
                    // Total follows the parts, and nothing else moves.
                    _total = _inTime + _holdTime + _outTime;
                }
            }
            // Rounded to the nearest millisecond here, unlike the truncating cast used for the
            // hold duration.
            _inFX.TimeDuration = (int)Math.Round(_inTime * 1000);
            _outFX.TimeDuration = (int)Math.Round(_outTime * 1000);
            // Events fire only after all fields are settled, so listeners read a consistent set.
            FirePropertyChanged("AreInOutSpeedLinked");
            FirePropertyChanged("InFXDuration");
            FirePropertyChanged("OutFXDuration");
            FirePropertyChanged("TotalTime");

        }

        /// <summary>
        /// Loads the patch first and stores it on this ticker, so it is also written into the
        /// metadata XML and stays set after saving; an IOException is thrown when no patch can be
        /// loaded.
        /// </summary>
        public void SaveAsStreamingFile(string streamFile, string patchFile, OutputPatchInfo pInfo)
        {
            OutputPatch patch = PatchFile.GetPatch(patchFile, pInfo);
            if (patch == null) { throw new IOException("Could not load patch from patch file."); }

            this._patch = patch;

            this.SaveAsStreamingFile(streamFile);
        }

        /**
         * Saves the ticker as a streaming file.
         * */
        public void SaveAsStreamingFile(String streamFile)
        {
            // The metadata, including the full ticker XML, is built first because the writer takes
            // it when it is created.
            StreamingFileXmlMeta meta = CreateStreamMeta();


            StreamingFileWriter writer = new StreamingFileWriter(streamFile, meta);


            // Without a patch there is no converter, so the file holds only the metadata.
            if (this._patch == null)
            {
                writer.Close();
                return;
            }

            BitmapToStreamConverter conv;
            try
            {
                conv = new BitmapToStreamConverter(this._patch);
            }
            catch (Exception e)
            {
                conv = null;
                // The converter error is kept as the inner exception.
                throw new IOException("Could not create stream converter.", e);
            }


            // For a colour or image source this one bitmap is the background of every frame; for
            // video it is replaced by a sample per frame.
            Bitmap current = null;
            VideoFrameSampler vfs = null;

            //create a coloured or image background
            current = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics graph = Graphics.FromImage(current))
            {
                // The colour goes down first, so transparent or faded parts of the image show the
                // colour through.
                graph.FillRectangle(new SolidBrush(this.BackgroundColor), new Rectangle(0, 0, current.Width, current.Height));
                if (_bgSource == BackgroundSources.Image && _backgroundImage != null)
                {
                    // The stored image is already at text resolution and positioned, so it is
                    // drawn unscaled at the origin.
                    graph.DrawImageUnscaled(_backgroundImage, new System.Drawing.Point(0, 0));
                }
            }

            if (_bgSource == BackgroundSources.Video)
            {
                //init the videoFrameSampler
                try
                {
                    // The sampler receives the same intensity, scale, offsets and colour as the
                    // image path, and must be started before it is sampled.
                    vfs = new VideoFrameSampler(_videoPath, _text.Resolution.Width, _text.Resolution.Height, this._intensity, this.ScaleX, this.ScaleY, this.OffsetX, this.OffsetY, this.BackgroundColor);
                    vfs.Start();
                }
                catch (Exception e)
                {
                    // A partly created sampler is stopped and disposed before the error is
                    // rethrown as an IOException with the original inside.
                    try { if (vfs != null) { vfs.Stop(); vfs.Dispose(); } }
                    finally { vfs = null; }
                    throw new IOException("Could not load background video file.", e);
                }
            }

            // Each frame is written with the time before its own duration is added, so the first
            // frame is at 0.
            double time = 0;

            // add in fx
            _inFX.Init();
            // Each phase calls Init before its steps are pulled; GetNextStep returning null ends
            // the phase.
            Bitmap fxFrame = null;
            while ((fxFrame = _inFX.GetNextStep()) != null)
            {
                // A new bitmap per frame: background first, then the effect step drawn over it.
                Bitmap textFrame = new Bitmap(this.Text.Resolution.Width, this.Text.Resolution.Height);
                if (_bgSource == BackgroundSources.Video)
                {
                    // Video is sampled at the start time of this frame.
                    current = vfs.RequestSample(time);
                }
                using (Graphics gr = Graphics.FromImage(textFrame))
                {
                    gr.DrawImageUnscaled(current, 0, 0);
                    gr.DrawImageUnscaled(fxFrame, 0, 0);
                }
                // The timestamp is rounded to a whole number and cast to uint.
                conv.WriteBitmapToStream((uint)Math.Round(time), textFrame, writer, false);
                time += _inFX.FrameDuration;
            }
            
            // The hold phase continues on the same clock, so timestamps run on from the in phase
            // without a gap.
            _holdFX.Init();
            while ((fxFrame = _holdFX.GetNextStep()) != null)
            {
                Bitmap textFrame = new Bitmap(this.Text.Resolution.Width, this.Text.Resolution.Height);
                if (_bgSource == BackgroundSources.Video)
                {
                    current = vfs.RequestSample(time);
                }
                using (Graphics gr = Graphics.FromImage(textFrame))
                {
                    gr.DrawImageUnscaled(current, 0, 0);
                    gr.DrawImageUnscaled(fxFrame, 0, 0);
                }
                conv.WriteBitmapToStream((uint)Math.Round(time), textFrame, writer, false);
                time += _holdFX.FrameDuration;
            }

            // The out phase also continues the same clock.
            _outFX.Init();
            while ((fxFrame = _outFX.GetNextStep()) != null)
            {
                Bitmap textFrame = new Bitmap(this.Text.Resolution.Width, this.Text.Resolution.Height);
                if (_bgSource == BackgroundSources.Video)
                {
                    current = vfs.RequestSample(time);
                }
                using (Graphics gr = Graphics.FromImage(textFrame))
                {
                    gr.DrawImageUnscaled(current, 0, 0);
                    gr.DrawImageUnscaled(fxFrame, 0, 0);
                }
                conv.WriteBitmapToStream((uint)Math.Round(time), textFrame, writer, false);
                time += _outFX.FrameDuration;
            }


            // The writer is closed first, then the sampler is stopped; any error while stopping it
            // is swallowed.
            writer.Close();
            if (vfs != null)
            {
                try { try { vfs.Stop(); vfs.Dispose(); } catch { } }
                finally { vfs = null; }
            }
        }


        /// <summary>
        /// An iterator: nothing runs until enumeration starts, the video sampler is created on the
        /// first MoveNext, and the finally block runs when enumeration ends or the enumerator is
        /// disposed, as foreach does.
        /// </summary>
        public IEnumerable<TickerFrame> GetFrames()
        {
            Bitmap current = null;
            VideoFrameSampler vfs = null;
            if (_bgSource == BackgroundSources.Video)
            {
                //init the videoFrameSampler
                try
                {
                    vfs = new VideoFrameSampler(_videoPath, _text.Resolution.Width, _text.Resolution.Height, this._intensity, this.ScaleX, this.ScaleY, this.OffsetX, this.OffsetY, this.BackgroundColor);
                    vfs.Start();
                }
                catch (Exception e)
                {
                    // The sampler error is kept as the inner exception.
                    throw new Exception("Could not load background video file.", e);
                }
            }
            else
            {
                //create a coloured or image background
                current = new Bitmap(Text.Resolution.Width, Text.Resolution.Height);
                // The background is built once here and reused for every frame.
                using (Graphics graph = Graphics.FromImage(current))
                {
                    graph.FillRectangle(new SolidBrush(BackgroundColor), new Rectangle(0, 0, current.Width, current.Height));
                    if (_bgSource == BackgroundSources.Image && _backgroundImage != null)
                    {
                        // Drawn with an explicit size equal to the text resolution, which the
                        // stored image already has.
                        graph.DrawImageUnscaled(_backgroundImage, 0, 0, current.Width, current.Height);
                    }
                }
            }

            try
            {
                double time = 0;

                // add in fx
                _inFX.Init();

                //update live-text it hasn't been updated since last evaluation
                if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                {
                    // When the live source reports a change, Text.TextBitmap is replaced by a
                    // fresh rendering of the live text before the phase starts.
                    Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                }


                Bitmap fxFrame = null;
                while ((fxFrame = _inFX.GetNextStep()) != null)
                {
                    Bitmap textFrame = new Bitmap(Text.Resolution.Width, Text.Resolution.Height);
                    if (_bgSource == BackgroundSources.Video)
                    {
                        current = vfs.RequestSample(time);
                    }
                    using (Graphics gr = Graphics.FromImage(textFrame))
                    {
                        gr.DrawImageUnscaled(current, 0, 0);
                        gr.DrawImageUnscaled(fxFrame, 0, 0);
                    }
                    // Time is advanced before yielding, so each frame carries its end time: the
                    // first frame carries one FrameDuration, not 0.
                    time += _inFX.FrameDuration;

                    // Checked after this frame is composed, so a new text bitmap can only affect
                    // later steps.
                    if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                    {
                        Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                    }
                    // Each yielded frame owns a new bitmap.
                    yield return new TickerFrame(textFrame, time);
                }

                // The hold phase continues on the same clock and checks the live text again.
                _holdFX.Init();

                //update live-text it hasn't been updated since last evaluation
                if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                {
                    Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                }


                while ((fxFrame = _holdFX.GetNextStep()) != null)
                {
                    Bitmap textFrame = new Bitmap(Text.Resolution.Width, Text.Resolution.Height);
                    if (_bgSource == BackgroundSources.Video)
                    {
                        current = vfs.RequestSample(time);
                    }
                    using (Graphics gr = Graphics.FromImage(textFrame))
                    {
                        gr.DrawImageUnscaled(current, 0, 0);
                        gr.DrawImageUnscaled(fxFrame, 0, 0);
                    }
                    time += _holdFX.FrameDuration;
                    if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                    {
                        Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                    }
                    yield return new TickerFrame(textFrame, time);
                }

                // The out phase continues on the same clock and checks the live text again.
                _outFX.Init();

                //update live-text it hasn't been updated since last evaluation
                if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                {
                    Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                }


                while ((fxFrame = _outFX.GetNextStep()) != null)
                {
                    Bitmap textFrame = new Bitmap(Text.Resolution.Width, Text.Resolution.Height);
                    if (_bgSource == BackgroundSources.Video)
                    {
                        current = vfs.RequestSample(time);
                    }
                    using (Graphics gr = Graphics.FromImage(textFrame))
                    {
                        gr.DrawImageUnscaled(current, 0, 0);
                        gr.DrawImageUnscaled(fxFrame, 0, 0);
                    }
                    time += _outFX.FrameDuration;
                    if (_isRealLive && Text.RealLiveText.NeedsUpdate())
                    {
                        Text.TextBitmap = TextRenderer.RenderLiveText2Bitmap(Text.RealLiveText);
                    }
                    yield return new TickerFrame(textFrame, time);
                }
            }
            finally
            {
                // Runs on completion or early disposal; errors while stopping the sampler are
                // swallowed.
                try
                {
                    try
                    {
                        if (vfs != null)
                        {
                            vfs.Stop();
                            vfs.Dispose();
                        }
                    }
                    catch { }
                }
                finally { vfs = null; }
            }
        }

        /// <summary>
        /// Wraps the ticker XML with the generator name and version that LoadFromMeta checks.
        /// </summary>
        private StreamingFileXmlMeta CreateStreamMeta()
        {
            StreamingFileXmlMeta meta = new StreamingFileXmlMeta();
            meta.GeneratorName = TICKER_GENERATOR_NAME;
            meta.GeneratorVersion = TICKER_CURRENT_VERSION;
            meta.GeneratorData = GetXmlDefintion();
            return meta;
        }

        /// <summary>
        /// Writes a Generator_Data root holding one TickerSet element with Background, InFX,
        /// HoldFX, OutFX and Text children, plus the patch when set; the text's own XML is nested
        /// into Text afterwards.
        /// </summary>
        public XmlDocument GetXmlDefintion()
        {

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Generator_Data"));

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // The writer appends straight into the document under the root, and must be closed
                // before the Text element below can be found.
                XmlWriter writer = doc.DocumentElement.CreateNavigator().AppendChild();
                writer.WriteStartElement("TickerSet");

                // XmlConvert writes culture-invariant values, which the XmlConvert parsing in
                // LoadFromMeta reads back.
                writer.WriteAttributeString("Width", XmlConvert.ToString(_text.Resolution.Width));
                writer.WriteAttributeString("Height", XmlConvert.ToString(_text.Resolution.Height));
                writer.WriteAttributeString("LinkInOutSpeed", XmlConvert.ToString(_linkInOutSpeed));

                //write background infos
                writer.WriteStartElement("Background");
                writer.WriteAttributeString("Source", Enum.GetName(typeof(BackgroundSources), _bgSource));
                // Only the value of the current source is saved; the paths and colour of the other
                // sources are not.
                switch (_bgSource)
                {
                    case BackgroundSources.SolidColor:
                        // WPF writes a colour as #AARRGGBB, which ColorConverter.ConvertFromString
                        // parses on load.
                        writer.WriteAttributeString("Value", _bgColorWpf.ToString());
                        break;
                    case BackgroundSources.Image:
                        writer.WriteAttributeString("Value", _imagePath);
                        break;
                    case BackgroundSources.Video:
                        writer.WriteAttributeString("Value", _videoPath);
                        break;
                }
                writer.WriteAttributeString("ScaleX", XmlConvert.ToString(_scaleX));
                writer.WriteAttributeString("ScaleY", XmlConvert.ToString(_scaleY));
                writer.WriteAttributeString("OffsetX", XmlConvert.ToString(_offsetX));
                writer.WriteAttributeString("OffsetY", XmlConvert.ToString(_offsetY));
                writer.WriteAttributeString("Intensity", XmlConvert.ToString(_intensity));

                writer.WriteEndElement();//background


                writer.WriteStartElement("InFX");
                writer.WriteAttributeString("Name", _inFX.Name);
                // Durations are saved in seconds, as held here, not as the effects' milliseconds.
                writer.WriteAttributeString("Duration", XmlConvert.ToString(_inTime));
                writer.WriteEndElement();

                writer.WriteStartElement("HoldFX");
                writer.WriteAttributeString("Name", _holdFX.Name);
                writer.WriteAttributeString("Duration", XmlConvert.ToString(_holdTime));
                writer.WriteEndElement();


                writer.WriteStartElement("OutFX");
                writer.WriteAttributeString("Name", _outFX.Name);
                writer.WriteAttributeString("Duration", XmlConvert.ToString(_outTime));
                writer.WriteEndElement();

                writer.WriteStartElement("Text");
                writer.WriteAttributeString("AntiAlias", XmlConvert.ToString(_text.IsAntiAliased));
                // Left out when there is no font name; the loader then keeps the name null.
                if (_text.InternalFontName != null) { writer.WriteAttributeString("InternalFontName", _text.InternalFontName); }

                writer.WriteAttributeString("HorizontalOffset", XmlConvert.ToString(_text.HorizontalOffset));
                writer.WriteAttributeString("VerticalOffset", XmlConvert.ToString(_text.VerticalOffset));
                writer.WriteAttributeString("TextAlignment", Enum.GetName(typeof(System.Windows.TextAlignment), (_text.TextAlignment)));                
                
                writer.WriteEndElement(); //text

                //write patch into stream
                if (this._patch != null)
                {
                    // The patch is written inside the TickerSet element, where the loader looks it
                    // up by tag name.
                    this._patch.WriteToXml(writer);
                }
                                                
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();

                // The root of the text's own XML document is copied in and nested under the first
                // Text element.
                XmlNode newChild = doc.ImportNode(_text.TextXML.DocumentElement, true);
                doc.DocumentElement.GetElementsByTagName("Text")[0].AppendChild(newChild);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is a fixed prefix
                // plus the original message.
                throw new Exception("Failed to write file.\n" + ex.Message);
            }
            return doc;
        }

        /// <summary>
        /// Loads a ticker-file as described in the given meta-data.
        /// </summary>
        public static TickerSet LoadFromMeta(StreamingFileXmlMeta meta)
        {
            // Loads into a fresh ticker, then sets the effects' shared static MAX_FRAMERATE from
            // the patch, or 40 without a patch or a positive limit; being static, it applies to
            // every ticker in the process.
            TickerSet ts = new TickerSet();
            LoadFromMeta(meta, ts);

            if( ts.OutputPatch != null && ts.OutputPatch.OutputPatchInfo.MaximumFramerate > 0)
            {
                ZensaTra.Ticker.Effects.AbstractTickerFX.MAX_FRAMERATE = ts.OutputPatch.OutputPatchInfo.MaximumFramerate;
            }
            else
            {
                ZensaTra.Ticker.Effects.AbstractTickerFX.MAX_FRAMERATE = 40;
            }
            // the effects' timing depends on the frame rate
            ts.UpdateTimes(false);

            return ts;
        }

        /// <summary>
        /// Loads a ticker-file as described in the given meta-data.
        /// </summary>
        /// <param name="maxFrameRate">maximum framerate to be used</param>
        public static TickerSet LoadFromMeta(StreamingFileXmlMeta meta, int maxFrameRate)
        {
            // Same as above, but with a caller-given frame rate, set whether or not a patch is
            // present.
            TickerSet ts = new TickerSet();
            LoadFromMeta(meta, ts);
            ZensaTra.Ticker.Effects.AbstractTickerFX.MAX_FRAMERATE = maxFrameRate;
            ts.UpdateTimes(false);

            return ts;
        }

        /// <summary>
        /// Allows the text elements of the WPF assembly that holds FlowDocument, plus solid and
        /// gradient brushes, gradient stops, text decorations, pens and x:Null. A null type is
        /// rejected.
        /// </summary>
        private static bool IsTextMarkupType(Type t)
        {
            return t != null && ((t.Assembly == typeof(FlowDocument).Assembly && typeof(FrameworkContentElement).IsAssignableFrom(t))
                || t == typeof(SolidColorBrush) || typeof(GradientBrush).IsAssignableFrom(t) || t == typeof(GradientStop) || t == typeof(GradientStopCollection)
                || t == typeof(TextDecoration) || t == typeof(TextDecorationCollection) || t == typeof(System.Windows.Media.Pen) || t == typeof(NullExtension));
        }

        /// <summary>
        /// Fills an existing ticker from the metadata. Order matters: resolution before the image,
        /// image before scale and offsets, effects before their durations, and time updates blocked
        /// until the end.
        /// </summary>
        public static void LoadFromMeta(StreamingFileXmlMeta meta, TickerSet ts)
        {
            // The comparison is exact and case-sensitive.
            if (!meta.GeneratorName.Equals(TICKER_GENERATOR_NAME))
            {
                throw new IOException("Stream file wasn't created with QuickTicker, but with " + meta.GeneratorName);
            }

            if (meta.GeneratorVersion < TICKER_MIN_VERSION)
            {
                throw new IOException("This stream file was created with an older version of QuickTicker. Can't open it.");
            }

            XmlDocument doc = meta.GeneratorData;

            // Blocked until the end of this method, so each setter below only stores its value.
            ts.BlockTimeUpdate = true;

            #region Read Definition
            // The search spans the whole document and only the first match is used.
            XmlNodeList tickerSetRoot = doc.GetElementsByTagName("TickerSet");
            if (tickerSetRoot.Count == 0 || !tickerSetRoot[0].LocalName.Equals("TickerSet"))
            {
                throw new Exception("Meta information does not contain a ticker definition");
            }

            XmlElement tickerSetInfo = (XmlElement)tickerSetRoot[0];
            // Set first because the image setter and the background scaling read the resolution.
            ts._text.Resolution = new System.Drawing.Size(XmlConvert.ToInt32(tickerSetInfo.GetAttribute("Width")), XmlConvert.ToInt32(tickerSetInfo.GetAttribute("Height")));
            // A missing LinkInOutSpeed attribute means unlinked.
            ts._linkInOutSpeed = false;
            if (tickerSetInfo.HasAttribute("LinkInOutSpeed"))
            {
                ts._linkInOutSpeed = XmlConvert.ToBoolean(tickerSetInfo.GetAttribute("LinkInOutSpeed"));
            }

            tickerSetInfo = (XmlElement)doc.GetElementsByTagName("Background")[0];
            // Set before the image so that its first rebuild already uses the saved intensity.
            ts.Intensity = XmlConvert.ToByte(tickerSetInfo.GetAttribute("Intensity"));
            BackgroundSources src = (BackgroundSources)Enum.Parse(typeof(BackgroundSources), tickerSetInfo.GetAttribute("Source"));
            string value = tickerSetInfo.GetAttribute("Value");
            if (src == BackgroundSources.SolidColor)
            {
                ts.BackgroundColorWpf = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
            }
            else if (src == BackgroundSources.Image)
            {
                // A missing image or video file is skipped without error; the source is still set
                // below, and drawing then has no image or video path to use.
                if (File.Exists(value))
                {
                    ts.ImagePath = value;
                }
            }
            else if (src == BackgroundSources.Video)
            {
                if (File.Exists(value))
                {
                    ts.VideoPath = value;
                }
            }
            // Read after the image, whose setter fits scale and offsets to it.
            ts.OffsetX = XmlConvert.ToInt32(tickerSetInfo.GetAttribute("OffsetX"));
            ts.OffsetY = XmlConvert.ToInt32(tickerSetInfo.GetAttribute("OffsetY"));
            ts.ScaleX = XmlConvert.ToDouble(tickerSetInfo.GetAttribute("ScaleX"));
            ts.ScaleY = XmlConvert.ToDouble(tickerSetInfo.GetAttribute("ScaleY"));
            ts.BackgroundSource = src;

            tickerSetInfo = (XmlElement)doc.GetElementsByTagName("InFX")[0];
            string name = tickerSetInfo.GetAttribute("Name");
            // The effect is chosen by its saved name, and its saved duration is applied
            // afterwards.
            ts.InFX = (InTickerFX)TickerEffects.CreateInEffectInstance(name, ts);

            ts.InFXDuration = XmlConvert.ToDouble(tickerSetInfo.GetAttribute("Duration"));

            tickerSetInfo = (XmlElement)doc.GetElementsByTagName("HoldFX")[0];
            name = tickerSetInfo.GetAttribute("Name");
            // The HoldFX setter still stashes or restores the hold time while updates are blocked,
            // and the saved duration set next overrides it.
            ts.HoldFX = (HoldTickerFX)TickerEffects.CreateHoldEffectInstance(name, ts);
            ts.HoldFXDuration = XmlConvert.ToDouble(tickerSetInfo.GetAttribute("Duration"));
            
            tickerSetInfo = (XmlElement)doc.GetElementsByTagName("OutFX")[0];
            name = tickerSetInfo.GetAttribute("Name");
            ts.OutFX = (OutTickerFX)TickerEffects.CreateOutEffectInstance(name, ts);
            ts.OutFXDuration = XmlConvert.ToDouble(tickerSetInfo.GetAttribute("Duration"));

            tickerSetInfo = (XmlElement)doc.GetElementsByTagName("Text")[0];
            // Anti-aliasing defaults to off when the attribute is missing.
            bool antiAlias = (tickerSetInfo.HasAttribute("AntiAlias")) ? XmlConvert.ToBoolean(tickerSetInfo.GetAttribute("AntiAlias")) : false;
            string internalFontName = null;
            if (tickerSetInfo.HasAttribute("InternalFontName")) { internalFontName = tickerSetInfo.GetAttribute("InternalFontName"); } 
            // A UseInternalFont flag counts only when no InternalFontName is given, and then
            // selects the default internal font.
            if(internalFontName == null && tickerSetInfo.HasAttribute("UseInternalFont") && XmlConvert.ToBoolean(tickerSetInfo.GetAttribute("UseInternalFont"))){
                internalFontName = InternalFonts.DEFAULT_FONT;
            }
                

            // Both offsets are required and throw if missing or malformed.
            int hOffset = XmlConvert.ToInt32(tickerSetInfo.GetAttribute("HorizontalOffset"));
            int vOffset = XmlConvert.ToInt32(tickerSetInfo.GetAttribute("VerticalOffset"));
            TextAlignment align = TextAlignment.Left;
            // A missing or unknown alignment silently leaves Left.
            if (tickerSetInfo.HasAttribute("TextAlignment")) { try { align = (TextAlignment)Enum.Parse(typeof(TextAlignment), tickerSetInfo.GetAttribute("TextAlignment")); } catch { } }

            FlowDocument tDoc = null;
            // The first FlowDocument element anywhere in the metadata is the text.
            XmlNode flowNode = doc.GetElementsByTagName("FlowDocument")[0];
            // The file may come from outside: its text markup may only create text elements and
            // their brushes and decorations, no other type, before it is loaded.
            using (System.Xaml.XamlXmlReader check = new System.Xaml.XamlXmlReader(new XmlNodeReader(flowNode), XamlReader.GetWpfSchemaContext()))
            {
                // Walks every XAML node and throws at the first object of a type not allowed; a
                // type with no CLR type behind it gives null and is rejected too.
                while (check.Read())
                {
                    if (check.NodeType == System.Xaml.XamlNodeType.StartObject && !IsTextMarkupType(check.Type.UnderlyingType))
                    {
                        throw new Exception("The text contains markup that is not text: " + check.Type.Name);
                    }
                }
            }
            // A second reader is needed because the check consumed the first, and the load only
            // happens once the whole markup has passed.
            using (XmlNodeReader reader = new XmlNodeReader(flowNode))
            {
                tDoc = (FlowDocument)XamlReader.Load(reader);
            }

            //load the patch
            tickerSetInfo = doc.GetElementsByTagName("OutputPatch")[0] as XmlElement;
            // The patch is optional; without one, OutputPatch stays null.
            if (tickerSetInfo != null)
            {
                OutputPatch patch = ZensaTra.Patch.OutputPatch.LoadFromXml(tickerSetInfo);
                ts.OutputPatch = patch;
            }
            #endregion

            #region Evaluate Text Flow

            // Scans the raw XML for Hyperlink elements whose Tag holds JSON for a live source.
            XmlNodeList hyperlinks = doc.GetElementsByTagName("Hyperlink");

            for (int i = 0; i < hyperlinks.Count; i++)
            {
                XmlElement current = (XmlElement)hyperlinks[i];

                //check width, height
                String json = "";
                if (current.HasAttribute("Tag"))
                {
                    json = current.GetAttribute("Tag");
                }

                if (!String.IsNullOrEmpty(json))
                {
                    // Sources that are not XPathSource give null and are ignored; the flag is only
                    // ever turned on here, never reset.
                    XPathSource ls = AbstractLiveSource.CreateFromJson(json) as XPathSource;
                    if (ls != null)
                    {
                        // any field of fixed width makes the ticker real-live
                        ts._isRealLive |= ls.FixedWidth > 0;
                    }
                }
            }

            // Any change event from the text runs UpdateTimes through the constructor's handler,
            // which still returns at once here.
            ts.Text.TextFlowDocument = tDoc;
            ts.Text.HorizontalOffset = hOffset;
            ts.Text.VerticalOffset = vOffset;
            ts.Text.IsAntiAliased = antiAlias;
            ts.Text.InternalFontName = internalFontName;
            ts.Text.TextAlignment = align;

            // The static text bitmap is always rendered; the live-text object only for a real-live
            // ticker.
            ts.Text.TextBitmap = TextRenderer.RenderTextBitmap(tDoc, ts.Text.TextAlignment, ts.Text.InternalFontName, ts.Text.IsAntiAliased);
            if (ts.IsRealLive)
            {
                ts.Text.RealLiveText = TextRenderer.RenderLiveText(tDoc, ts.Text.TextAlignment, ts.Text.InternalFontName, ts.Text.IsAntiAliased);
            }

            #endregion
            // One final update from the loaded parts with keepTotal false: unlinked, the total
            // becomes in + hold + out, while linked, the out time is recomputed from the in time
            // and the step ratio.
            ts.BlockTimeUpdate = false;
            ts.UpdateTimes(false);
        }

        #region PropertyChanged EventHandling
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null to invoke.
        /// </summary>
        private void FirePropertyChanged(string name) { PropertyChangedEventHandler handler = PropertyChanged; if (handler != null) { handler(this, new PropertyChangedEventArgs(name)); } }
        #endregion

        #region Background Image Stuff

        /// <summary>
        /// Without an original image the scaled copy is dropped too; otherwise it is rebuilt from
        /// the original, never from an earlier scaled copy.
        /// </summary>
        private void UpdateBackground()
        {
            if (_originalBackgroundImage == null)
            {
                _backgroundImage = null;
                return;
            }


            Bitmap br = ScaleBackgroundImage(_originalBackgroundImage);


            _backgroundImage = br;
        }

        /// <summary>
        /// Centres the scaled image on a canvas of the text resolution, then shifts it by the
        /// offsets. Example: width 1920, image 1000 wide, ScaleX 2 gives a scaled width of 2000 and
        /// offX = OffsetX - 40. Anything outside the canvas is clipped.
        /// </summary>
        private Bitmap ScaleBackgroundImage(Image unscaledImage)
        {
            int tW = Text.Resolution.Width;
            int tH = Text.Resolution.Height;

            Bitmap br = new Bitmap(tW, tH, System.Drawing.Imaging.PixelFormat.Format32bppArgb);


            //set intensity
            System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();
            matrix.Matrix00 = 1;
            matrix.Matrix11 = 1;
            matrix.Matrix22 = 1;
            // Only alpha is changed: it is multiplied by intensity / 100.
            matrix.Matrix33 = _intensity / 100.0F;
            matrix.Matrix44 = 0.0f;
            System.Drawing.Imaging.ImageAttributes attr = new System.Drawing.Imaging.ImageAttributes();

            attr.SetColorMatrix(matrix);


            int offX = _offsetX - ((int)Math.Round(unscaledImage.Width * _scaleX) - tW) / 2;
            int offY = _offsetY - ((int)Math.Round(unscaledImage.Height * _scaleY) - tH) / 2;

            using (Graphics graph = Graphics.FromImage(br))
            {              
                // The whole source image is drawn into the scaled destination rectangle through
                // the intensity matrix.
                graph.DrawImage(unscaledImage, new Rectangle(offX, offY,
                    (int)Math.Round(_scaleX * unscaledImage.Width), (int)Math.Round(_scaleY * unscaledImage.Height)), 0, 0, unscaledImage.Width, unscaledImage.Height, System.Drawing.GraphicsUnit.Pixel, attr);
            }

            return br;
        }
        #endregion

        /// <summary>
        /// True only when a patch is set and its width and height both equal the text resolution.
        /// </summary>
        public bool OutputPatchMatchesResolution()
        {
            if( this._patch != null)
            {
                return this._patch.OutputPatchInfo.Width == this._text.Resolution.Width && this._patch.OutputPatchInfo.Height == this._text.Resolution.Height;
            }
            return false;
        }

        /// <summary>
        /// A null document clears the flag. Otherwise it looks at each element end inside a Run
        /// whose parent is a Hyperlink with a JSON tag, and marks the ticker real-live on the first
        /// XPathSource with a fixed width, which ends the walk.
        /// </summary>
        public void UpdateRealLive(FlowDocument doc)
        {
            if (doc == null)
            {
                this._isRealLive = false;
                return;
            }
            bool isRealLive = false;
            for (TextPointer ptr = doc.ContentStart; ptr != null && ptr.CompareTo(doc.ContentEnd) <= 0 && !isRealLive; ptr = ptr.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (ptr.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    Run r = ptr.Parent as Run;
                    if (r != null)
                    {
                        Hyperlink hl = r.Parent as Hyperlink;
                        if (hl != null)
                        {
                            string json = hl.Tag as string;
                            if (!string.IsNullOrEmpty(json))
                            {
                                XPathSource ls = AbstractLiveSource.CreateFromJson(json) as XPathSource;
                                if (ls != null && ls.FixedWidth > 0)
                                {
                                    isRealLive = true;
                                }
                            }
                            ptr = ptr.GetNextContextPosition(LogicalDirection.Forward);
                        }
                    }
                }
            }
            this._isRealLive = isRealLive;
        }
    }
}
