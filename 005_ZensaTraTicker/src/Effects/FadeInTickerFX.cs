/*
 * Fades the text in at its aligned position by drawing its bitmap with rising alpha, adding the
 * base class's step length to a counter on each call until the counter reaches 255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZensaTra.Ticker.Effects
{
	public class FadeInTickerFX : InTickerFX
	{		
		public static String NAME = "Fade In";
		
		private int stepNr;

		public FadeInTickerFX(TickerText text)
			: base(text)
		{	
			
		}

		public override int StepCount
		{
			get { return 255; }
		}

		public override String Name
		{
			get { return NAME; }
		}
		
		public override Bitmap GetNextStep()
		{
			stepNr += this.StepLength();
			// The counter is raised before drawing, so the first frame already has some alpha: a
			// step length of 5 gives 5/255 first, and the call that reaches 255 returns null
			// instead of a fully opaque frame.
			if (stepNr >= 255)
				return null;

			ImageAttributes atts = new ImageAttributes();
			ColorMatrix mat = new ColorMatrix();
			mat.Matrix00 = 1.0f;
			mat.Matrix11 = 1.0f;
			mat.Matrix22 = 1.0f;
			// Only the alpha row is scaled, so colours stay unchanged while opacity runs from 0 to
			// 1.
			mat.Matrix33 = (float)(stepNr/255.0);
			mat.Matrix44 = 1.0f;
			atts.SetColorMatrix(mat);

            Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.DrawImage(_text.TextBitmap, new Rectangle(_text.CentralPosition, _text.TextBitmap.Size), 0, 0, _text.TextBitmap.Width, _text.TextBitmap.Height, GraphicsUnit.Pixel, atts);
            }
			return bmp;
		}

		public override void Init()
		{
			stepNr = 0;
		}
	}
}
