/*
 * Hides the centred text behind black that slides down from above the frame, led by a soft
 * gradient edge. InitFadeBrush builds a tall overlay: solid black on top, with a
 * black-to-transparent gradient below it. Init parks this overlay just above the frame. Each
 * GetNextStep then moves it down and draws it over the text until it covers the frame.
 */
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
    public class FadeOutDownTicker : OutTickerFX
    {
        public static string NAME = "Fade Out - Down";

        private Bitmap _bmpFade;

        private int _gradientSize = 1;

        public override int StepCount
        {
            get
            {
                return _gradientSize + _text.Resolution.Height;
            }
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public FadeOutDownTicker(TickerText text) : base(text)
        {
            Init();
            // Replaces the start that Init just computed; only a later Init call puts the overlay
            // back above the frame.
            _currentPos = new Point(0, 0);
        }

        public override Bitmap GetNextStep()
        {
            _currentPos.Y += StepLength();
            // Past 0 the black part has fully covered the frame, so the effect ends.
            if (_currentPos.Y > 0)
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
            _currentPos = new Point(0, -_bmpFade.Height);
        }

        private void InitFadeBrush()
        {
            // At least 256 rows, or the frame height if larger; StepCount adds the height, e.g.
            // height 64 gives 256 + 64 = 320 steps, the distance the overlay travels from its Init
            // start to 0.
            _gradientSize = System.Math.Max(256, _text.Resolution.Height);
            var bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height + _gradientSize);
            using (var graSrc = Graphics.FromImage(bmp))
            {
                var gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new Rectangle(0, _text.Resolution.Height, bmp.Width, _gradientSize),
                    Color.FromArgb(255, 0, 0, 0),
                    Color.FromArgb(0, 0, 0, 0),
                    System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                graSrc.FillRectangle(Brushes.Black,        new Rectangle(0, 0                     , bmp.Width, _text.Resolution.Height));
                graSrc.FillRectangle(gradientBrush, new Rectangle(0, _text.Resolution.Height, bmp.Width, _gradientSize));
            }
            _bmpFade = bmp;
        }
    }
}
