/*
 * Slides the text in from the left until it reaches its centred X position; each GetNextStep first
 * advances by StepLength, then draws the text alone on a new frame.
 */
using System;
using System.Drawing;


namespace ZensaTra.Ticker.Effects
{
    public class RunInRightTickerFX : InTickerFX
    {
        public static String NAME = "Run-In - Right";

        public override Int32 StepCount
        {
            get
            {
                // Distance from -width to the centred X.
                return _text.TextBitmap.Width + _text.CentralPosition.X;
            }
        }

        public override String Name
        {
            get
            {
                return NAME;
            }
        }

        public RunInRightTickerFX(TickerText text)
            : base(text)
        {
            _currentPos = new Point(-_text.TextBitmap.Width, _text.CentralPosition.Y);
        }

        public override Bitmap GetNextStep()
        {
            _currentPos.X += StepLength();
            // Arriving at the centre returns null, ending the effect before a centred frame is
            // drawn.
            if (_currentPos.X >= _text.CentralPosition.X)
            {
                return null;
            }
            var bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (var graSrc = Graphics.FromImage(bmp))
            {
                graSrc.DrawImageUnscaled(_text.TextBitmap, _currentPos);
            }
            return bmp;
        }

        public override void Init()
        {
            // Aligns the start to whole strides: width 100, centre X 10 and _multiplier 4 give 110
            // steps, 27 strides, start 10 - 108 = -98.
            if (_multiplier > 1)
            {
                Int32 steps = StepCount / _multiplier;
                _currentPos = new Point(_text.CentralPosition.X - (steps * _multiplier), _text.CentralPosition.Y);
            }
            else
            {
                _currentPos = new Point(-_text.TextBitmap.Width, _text.CentralPosition.Y);
            }
        }
    }
}
