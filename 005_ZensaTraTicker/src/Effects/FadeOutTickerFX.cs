using System;
using System.Linq;
using ZensaTra.Ticker.Fonts;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZensaTra.Ticker.Effects
{
    /// <summary>
    /// fades the text out from fully visible to transparent.
    /// </summary>
    public class FadeOutTickerFX : OutTickerFX
    {
        /// <summary>
        /// defines the reusable running name, when the effect is displayed
        /// </summary>
        public static String NAME = "Fade Out";

        /// <summary>
        /// a translatable name
        /// when the effect is created.
        /// </summary>
        public override String Name { get { return NAME; } }

        /// <summary>
        /// a 255 step creator.
        /// </summary>
        public override Int32 StepCount
        {
            get
            {
                return 255;
            }
        }

        /// <summary>
        /// We are goiong from full to transparent so we need a stepping variable.
        /// </summary>
        private int stepNr = 0;

        /// <summary>
        /// creates a new effects with the given text
        /// </summary>
        /// <param name="text">a text to be displayed by this effects</param>
        public FadeOutTickerFX(TickerText text)
            : base(text)
        {
        }

        /// <summary>
        /// draws the text image with a decreasing opacity.
        /// </summary>
        /// <returns>the next image, or null when the effect is finished</returns>
        public override Bitmap GetNextStep()
        {
            // The step grows by StepLength on each call, so a larger step length finishes the fade
            // in fewer frames.
            stepNr += StepLength();
            // Null signals the end of the effect to the caller once the step reaches the full 255
            // range.
            if (stepNr >= 255)
            {
                return null;
            }

            ImageAttributes imageAttributes = new ImageAttributes();

            ColorMatrix cMatrix = new ColorMatrix();

            //// Make no modifications.
            cMatrix.Matrix00 = 1f;
            cMatrix.Matrix11 = 1f;
            cMatrix.Matrix22 = 1f;
            //// Apply transparency.
            cMatrix.Matrix33 = (float)(((255 - 1f) - stepNr) / 255f);
            cMatrix.Matrix44 = 1f;

            imageAttributes.SetColorMatrix(cMatrix);

            // A new frame-sized bitmap per step, with the text drawn at its central position; the
            // rest stays transparent.
            Bitmap b = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.DrawImage(_text.TextBitmap, new Rectangle(_text.CentralPosition, _text.TextBitmap.Size),
                        0, 0, _text.TextBitmap.Width,
                        _text.TextBitmap.Height,
                        GraphicsUnit.Pixel,
                        imageAttributes);
            }
            return b;

        }

        /// <summary>
        /// reset to begin fully visible.
        /// </summary>
        public override void Init()
        {
            this.stepNr = 0;
        }
    }
}
