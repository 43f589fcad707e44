/*
 * Reveals the text from right to left by sliding a dark overlay leftward across it. The overlay is
 * the frame width plus _gradientWidth wide: solid black over its first frame-width columns, then a
 * gradient from opaque to transparent. It starts at X 0, covering the whole frame in black, and
 * moves left by StepLength per GetNextStep. Each frame draws the centred text under the overlay,
 * and null is returned once the overlay has moved past its own width.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

namespace ZensaTra.Ticker.Effects
{
    public class FadeInLeftTicker : InTickerFX
    {
        public static string NAME = "Fade In - Left";

        private Bitmap _bmpFade;
        private int _gradientWidth = 1;
        
        public FadeInLeftTicker(TickerText text)
            :base(text)
        {
            Init();
            _currentPos = new Point(0, 0);
        }

        public override Bitmap GetNextStep()
        {
	        _currentPos.X -= StepLength();
	        if(_currentPos.X < -_bmpFade.Width) {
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
            _currentPos = new Point(0, 0);
        }

        private void InitFadeBrush()
        {
	        // The gradient is at least 256 columns wide, or the frame width if that is larger; a
	        // 64-wide frame gives 256 columns and a StepCount of 320.
	        _gradientWidth = Math.Max(256, _text.Resolution.Width);

            Bitmap bmpFade = new Bitmap(_text.Resolution.Width + _gradientWidth, _text.Resolution.Height);
            
            using(Graphics gFade = Graphics.FromImage(bmpFade)) {
                var gradientBrush = new LinearGradientBrush(new Rectangle(_text.Resolution.Width, 0, _gradientWidth, bmpFade.Height), Color.FromArgb(0xFF, 0x00, 0x00, 0x00), Color.FromArgb(0x00, 0x00, 0x00, 0x00), LinearGradientMode.Horizontal);
		        gFade.FillRectangle(Brushes.Black, new Rectangle(0, 0, _text.Resolution.Width, bmpFade.Height));
		        gFade.FillRectangle(gradientBrush, new Rectangle(_text.Resolution.Width, 0, _gradientWidth, bmpFade.Height));
            }
  
            _bmpFade = bmpFade;

        }

        public override int StepCount
        {
            get { return _gradientWidth + _text.Resolution.Width; }
        }

        public override string Name
        {
            get { return NAME; }
        }

    }
}
