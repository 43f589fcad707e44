/*
 * Slides the text in from the right edge until it reaches its centred position, drawing it at the
 * current position on an otherwise empty frame.
 */
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
    public class RunInLeftTickerFX : InTickerFX
    {
        public static string NAME = "Run-In - Left";
        
        public RunInLeftTickerFX(TickerText text)
            :base(text)
        {
            _currentPos = new Point(_text.Resolution.Width, _text.CentralPosition.Y);
        }

        public override int StepCount
        {
            get { return _text.Resolution.Width - _text.CentralPosition.X; }
        }

        public override string Name
        {
            get { return NAME; }
        }

        public override Bitmap GetNextStep()
        {
            _currentPos.X -= StepLength();
            // Null ends the effect as soon as the text would reach or pass its centre, so this
            // effect never returns a frame with the text exactly centred.
            if (_currentPos.X <= _text.CentralPosition.X)
            {
                return null;
            }
            else
            {
                Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImageUnscaled(_text.TextBitmap, _currentPos);
                }
                return bmp;
            }
        }

        public override void Init()
        {
            // With a multiplier, the start is moved so that its distance to the centre is a whole
            // multiple of it: width 100, centre X 10 and multiplier 4 give StepCount 90, 22 * 4 =
            // 88 and a start at X 98.
            if (_multiplier > 1)
            {
                int divStepCount = StepCount / _multiplier;
                _currentPos = new Point(divStepCount * _multiplier + _text.CentralPosition.X, _text.CentralPosition.Y);
            }
            else
            {
                _currentPos = new Point(_text.Resolution.Width, _text.CentralPosition.Y);
            }
        }
    }
}
