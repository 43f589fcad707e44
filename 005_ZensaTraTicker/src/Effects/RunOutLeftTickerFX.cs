/*
 * Moves the text from its centred position leftwards out of the frame. GetNextStep draws before
 * moving, so the first frame shows the text centred.
 */
using System;
using System.Drawing;


namespace ZensaTra.Ticker.Effects
{
    public class RunOutLeftTickerFX : OutTickerFX
    {
        public static String NAME = "Run-Out - Left";

        /// <summary>
        /// Total number of frames.
        /// </summary>
        public override Int32 StepCount
        {
            get
            {
                // Distance from the centred X to -width, where the text has fully left.
                return _text.TextBitmap.Width + _text.CentralPosition.X;
            }
        }

        public override String Name
        {
            get { return NAME; }
        }

        public RunOutLeftTickerFX(TickerText text)
            : base(text)
        {
            _currentPos = _text.CentralPosition;
        }

        public override Bitmap GetNextStep()
        {
            // Once the text's right edge is at or past the frame's left edge, the effect ends.
            if (_currentPos.X <= -_text.TextBitmap.Width)
            {
                return null;
            }
            var bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (var graSrc = Graphics.FromImage(bmp))
            {
                graSrc.DrawImageUnscaled(_text.TextBitmap, _currentPos);
            }
            _currentPos.X -= StepLength();
            return bmp;
        }

        public override void Init()
        {
            _currentPos = _text.CentralPosition;
        }
    }
}
