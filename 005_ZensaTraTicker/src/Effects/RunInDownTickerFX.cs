/*
 * Slides the text down from just above the frame until it reaches its centred position, drawing it
 * alone on a new frame each step.
 */
using System;
using System.Drawing;


namespace ZensaTra.Ticker.Effects
{
    public class RunInDownTickerFX : InTickerFX
    {
        public static String NAME = "Run-In - Down";

        public override Int32 StepCount
        {
            get
            {
                // Distance from -height to the centred Y.
                return _text.TextBitmap.Height + _text.CentralPosition.Y;
            }
        }

        public override String Name
        {
            get
            {
                return NAME;
            }
        }

        public RunInDownTickerFX(TickerText text)
            : base(text)
        {
            _currentPos = new Point(_text.CentralPosition.X, -_text.TextBitmap.Height);
        }

        public override Bitmap GetNextStep()
        {
            _currentPos.Y += StepLength();
            // Reaching the centred row ends the effect, so no frame with the text exactly centred
            // is produced here.
            if (_currentPos.Y >= _text.CentralPosition.Y)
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
            // Starts so that whole strides land exactly on the centre: height 20, centre Y 30 and
            // _multiplier 3 give 50 steps, 16 strides, start 30 - 48 = -18.
            if (_multiplier > 1)
            {
                Int32 steps = StepCount / _multiplier;
                _currentPos = new Point(_text.CentralPosition.X, _text.CentralPosition.Y - (steps * _multiplier));
            }
            else
            {
                _currentPos = new Point(_text.CentralPosition.X, -_text.TextBitmap.Height);
            }
        }
    }
}
