/*
 * Reveals the text from left to right by sliding a dark overlay rightward across it. The overlay
 * fades from transparent to opaque black over its first _gradientWidth columns and is solid black
 * over the frame-width remainder. Init places it at X -_gradientWidth so that the black part
 * covers the frame. Each GetNextStep moves it right by StepLength and draws the centred text
 * beneath it, and null is returned once X passes the frame width.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

namespace ZensaTra.Ticker.Effects
{
    public class FadeInRightTicker : InTickerFX
    {
        public static string NAME = "Fade In - Right";

        private Bitmap _bmpFade;
        private int _gradientWidth = 1;
          
        public FadeInRightTicker(TickerText text)
            :base(text)
        {
            Init();
        }

        public override int StepCount
        {
            // Travel from -_gradientWidth to the frame width; a 300-wide frame gives a 300-column
            // gradient and 600 steps.
            get { return _gradientWidth + _text.Resolution.Width; }
        }

        public override string Name
        {
            get { return NAME; }
        }

        public override Bitmap GetNextStep()
        {
	        _currentPos.X += StepLength();
	        if(_currentPos.X > _text.Resolution.Width) {
                return null;
	        } else {
                Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
                using (Graphics g = Graphics.FromImage(bmp)) {
                    g.DrawImageUnscaled(_text.TextBitmap, _text.CentralPosition);
                    g.DrawImageUnscaled(_bmpFade, _currentPos);
                }
                return bmp;
	        }
        }

        public override void Init()
        {
            InitFadeBrush();
            _currentPos = new Point(-_gradientWidth, 0);
        }

        private void InitFadeBrush()
        {
            _gradientWidth = Math.Max(256, _text.Resolution.Width);

            Bitmap bmpFade = new Bitmap(_text.Resolution.Width + _gradientWidth, _text.Resolution.Height);
            using (Graphics gFade = Graphics.FromImage(bmpFade)) {
                var gradientBrush = new LinearGradientBrush(new Rectangle(0, 0, _gradientWidth, bmpFade.Height), Color.FromArgb(0, 0, 0, 0), Color.FromArgb(0xFF, 0x00, 0x00, 0x00), LinearGradientMode.Horizontal);
                gFade.FillRectangle(Brushes.Black, new Rectangle(_gradientWidth, 0, _text.Resolution.Width, bmpFade.Height));
                gFade.FillRectangle(gradientBrush, new Rectangle(0, 0, _gradientWidth, bmpFade.Height));
            }

            _bmpFade = bmpFade;
        }
    }
}
