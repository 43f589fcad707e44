/*
 * Reveals the text from the top down by sliding a dark overlay down across it. The overlay has
 * frame width; its top _gradientSize rows fade from transparent to opaque black and its remaining
 * rows are solid black. It starts with its solid part covering the frame and moves down by
 * StepLength on each GetNextStep. Each frame draws the centred text and then the overlay on top,
 * and null is returned once the overlay's top passes the bottom edge.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

namespace ZensaTra.Ticker.Effects
{
    public class FadeInDownTicker : InTickerFX
    {
        public static string NAME = "Fade In - Down";

        private Bitmap _bmpFade;
        private int _gradientSize = 1;

        public FadeInDownTicker(TickerText text)
            :base(text)
        {
            Init();
        }

        public override int StepCount
        {
            // Distance the overlay travels, from -_gradientSize down to the frame height; a frame
            // 16 high gives 256 + 16 = 272.
            get { return _gradientSize + _text.Resolution.Height; }
        }

        public override string Name
        {
            get { return NAME; }
        }

        public override Bitmap GetNextStep()
        {
	        _currentPos.Y += StepLength();
	        if(_currentPos.Y > _text.Resolution.Height) {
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
            // InitFadeBrush must run first, since this start position depends on _gradientSize.
            _currentPos = new Point(0, -_gradientSize);
        }

        private void InitFadeBrush()
        {
            _gradientSize = Math.Max(256, _text.Resolution.Height);

            Bitmap bmpFade = new Bitmap(_text.Resolution.Width, _text.Resolution.Height + _gradientSize);
            
            using (Graphics gFade = Graphics.FromImage(bmpFade)) {
                var gradientBrush = new LinearGradientBrush(new Rectangle(0, 0, bmpFade.Width, _gradientSize), Color.FromArgb(0x00, 0x00, 0x00, 0x00), Color.FromArgb(0xFF, 0x00, 0x00, 0x00), LinearGradientMode.Vertical);
                gFade.FillRectangle(Brushes.Black, new Rectangle(0, _gradientSize, _text.Resolution.Width, bmpFade.Height));
                gFade.FillRectangle(gradientBrush, new Rectangle(0, 0, bmpFade.Width, _gradientSize));
            }
  
            _bmpFade = bmpFade;
        }
    }
}
