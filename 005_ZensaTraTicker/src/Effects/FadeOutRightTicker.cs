/*
 * Hides the centred text behind black that sweeps in from the left, with a soft gradient on its
 * right edge. InitFadeBrush builds an overlay as wide as the frame plus _gradientWidth, solid
 * black on the left and opaque-to-transparent on the right. Init places it fully left of the
 * frame, and each GetNextStep moves it right and draws it over the text.
 */
using System;
using System.Drawing;
using System.Linq;

namespace ZensaTra.Ticker.Effects
{
    public class FadeOutRightTicker : OutTickerFX
    {
        public static String NAME = "Fade Out - Right";

        private Bitmap _bmpFade;

        private Int32 _gradientWidth = 1;

        public override int StepCount
        {
            get
            {
                return _gradientWidth + _text.Resolution.Width;
            }
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public FadeOutRightTicker(TickerText text) : base(text)
        {
            Init();
        }

        public override Bitmap GetNextStep()
        {
            _currentPos.X += StepLength();
            // At X = 0 the black part covers the whole frame; any move past that ends the effect
            // with null.
            if (_currentPos.X > 0)
            {
                return null;
            }
            var bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (var graSrc = Graphics.FromImage(bmp))
            {
                graSrc.DrawImageUnscaled(_text.TextBitmap, _text.CentralPosition);
                graSrc.DrawImageUnscaled(_bmpFade, _currentPos);
            }
            return bmp;
        }

        public override void Init()
        {
            InitFadeBrush();
            _currentPos = new Point(-_bmpFade.Width, 0);
        }

        private void InitFadeBrush()
        {
            // Width of the gradient band, at least 256 pixels; the travel from -(width + band) to
            // 0 equals StepCount.
            _gradientWidth = System.Math.Max(256, _text.Resolution.Width);
            var bmp = new Bitmap(_text.Resolution.Width + _gradientWidth, _text.Resolution.Height);
            using (var graSrc = Graphics.FromImage(bmp))
            {
                var gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new Rectangle(_text.Resolution.Width, 0, _gradientWidth, bmp.Height),
                    Color.FromArgb(255, 0, 0, 0),
                    Color.FromArgb(0, 0, 0, 0),
                    System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                graSrc.FillRectangle(Brushes.Black, new Rectangle(0, 0, _text.Resolution.Width, bmp.Height));
                graSrc.FillRectangle(gradientBrush, new Rectangle(_text.Resolution.Width, 0, _gradientWidth, bmp.Height));
            }
            _bmpFade = bmp;
        }
    }
}
