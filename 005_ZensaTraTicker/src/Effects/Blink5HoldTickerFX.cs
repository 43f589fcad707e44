using System;
using ZensaTra.Ticker.Fonts;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZensaTra.Ticker.Effects
{
    /// <summary>
    /// lets the text blink by alternating the text image and an empty image.
    /// </summary>
    public class Blink5HoldTickerFX : HoldTickerFX
    {
        /// <summary>
        /// defines the reusable running name, when the effect is displayed
        /// </summary>
        public static String NAME = "Blink 5";

        /// <summary>
        /// count frame
        /// </summary>
        private int _frameCount = 0;

        private int _copyCount = 0;

        /// <summary>
        /// a translatable name
        /// when the effect is created.
        /// </summary>
        public override String Name { get { return NAME; } }

        /// <summary>
        /// a 10 step creator.
        /// </summary>
        public override Int32 StepCount
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// single bmp
        /// </summary>
        private Bitmap _singleBmp;

        /// <summary>
        /// empty
        /// </summary>
        private Bitmap _emptyBmp;

        /// <summary>
        /// creates a new effects with the given text
        /// </summary>
        /// <param name="text">a text to be displayed by this effects</param>
        public Blink5HoldTickerFX(TickerText text) : base( text)
        {
            // A negative factor is set here for this effect; its meaning lies in the base class.
            this.Factor = -10;
        }

        /// <summary>
        /// returns alternately the text image and the empty image.
        /// </summary>
        /// <returns>the next image, or null when the effect is finished</returns>
        public override Bitmap GetNextStep()
        {
            // count to one
            _copyCount++;

            // actually they are n times the same.
            if (_copyCount > _divider)
            {
                // this call is the first copy of the next frame
                _copyCount = 1;

                // count to ten
                _frameCount++;

                // end of effect
                if (_frameCount > StepCount)
                {
                    return null;
                }
            }

            // Even frames show the text and odd frames show nothing, so the effect starts and ends
            // with the text visible.
            if (_frameCount % 2 == 0)
            {
                // The same bitmap instances are returned on every call, so a caller must not
                // dispose or change them between frames.
                return _singleBmp;
            }
            else
            {
                return _emptyBmp;
            }
        }

        /// <summary>
        /// define the value
        /// </summary>
        public override void Init()
        {

            // single sized image
            Bitmap b = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.DrawImageUnscaled( _text.TextBitmap, _text.CentralPosition );
            }

            this._singleBmp = b;
            this._emptyBmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);

            // Resetting both counters lets the effect be played again from the first visible
            // frame.
            _frameCount = 0;
            _copyCount = 0;
        }
    }
}
