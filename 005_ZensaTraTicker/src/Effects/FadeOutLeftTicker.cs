/*
 * Hides the text by sliding a dark overlay in from the right edge. The overlay has a
 * transparent-to-black gradient of _gradientWidth columns followed by frame-width solid black. It
 * starts at X equal to the frame width, just outside the frame, and each GetNextStep moves it left
 * by StepLength. The gradient therefore darkens the text from the right before the black part
 * covers it, and null is returned once X is below -_gradientWidth.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Linq;

namespace ZensaTra.Ticker.Effects
{
    public class FadeOutLeftTicker : OutTickerFX
    {
        public static string NAME = "Fade Out - Left";

        private Bitmap _bmpFade;
        private int _gradientWidth = 1;
        
        public FadeOutLeftTicker(TickerText text)
            :base(text)
        {
            Init();
        }

        public override int StepCount
        {
            // Travel from the frame width down to -_gradientWidth, where the solid part exactly
            // covers the frame.
            get { return _gradientWidth + _text.Resolution.Width; }
        }
        
        public override string Name
        {
            get { return NAME; }
        }

        public override Bitmap GetNextStep()
        {
	        _currentPos.X -= StepLength();
	        if(_currentPos.X < -_gradientWidth) {
                return null;
	        } else {
                Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
                using(Graphics g = Graphics.FromImage(bmp)) {
                    g.DrawImageUnscaled(_text.TextBitmap, _text.CentralPosition);
                    g.DrawImageUnscaled(_bmpFade, _currentPos);
                }

                return bmp;
	        }
        }

        public override void Init()
        {
            InitFadeBrush();
            _currentPos = new Point(_text.Resolution.Width, 0);
        }

        private void InitFadeBrush()
        {
	        _gradientWidth = Math.Max(256, _text.Resolution.Width);

            Bitmap bmpFade = new Bitmap(_text.Resolution.Width + _gradientWidth, _text.Resolution.Height);
            using(Graphics gFade = Graphics.FromImage(bmpFade)) {
                var gradientBrush = new LinearGradientBrush(new Rectangle(0, 0, _gradientWidth, bmpFade.Height), Color.FromArgb(0x00, 0x00, 0x00, 0x00), Color.FromArgb(0xFF, 0x00, 0x00, 0x00), LinearGradientMode.Horizontal);
		        gFade.FillRectangle(Brushes.Black, new Rectangle(_gradientWidth, 0, _text.Resolution.Width, bmpFade.Height));
		        gFade.FillRectangle(gradientBrush, new Rectangle(0, 0, _gradientWidth, bmpFade.Height));
            }

            _bmpFade = bmpFade;
        }
    }
}
