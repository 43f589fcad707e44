/*
 * Fades the ticker text in from the bottom by sliding a mask upward over it. Init builds the mask;
 * each GetNextStep call moves it up by StepLength(), draws the centered text with the mask on top,
 * and returns null once the mask has left the frame.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ZensaTra.Ticker.Effects
{
	public class FadeInUpTicker : InTickerFX
	{
		private Bitmap _bmpFade;
		/// <summary>
		/// One step per row the mask moves: the gradient height and the display height.
		/// </summary>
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

		private int _gradientSize = 1;

		public FadeInUpTicker(TickerText text)
			: base(text)
		{
			Init();
			_currentPos = new Point(0, 0);
		}

		public override Bitmap GetNextStep()
		{
			_currentPos.Y -= StepLength();
			// Frames stop only after the mask's full height, display plus gradient, has passed
			// above the top edge.
			if (_currentPos.Y < -_bmpFade.Height)
			{
				return null;
			}

			Bitmap result = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
			using (Graphics g = Graphics.FromImage(result))
			{
				g.DrawImageUnscaled(_text.TextBitmap, _text.CentralPosition);
				g.DrawImageUnscaled(_bmpFade, _currentPos);
			}
			return result;
		}

		public override void Init()
		{
			InitFadeBrush();
			_currentPos = new Point(0, 0);
		}

		private void InitFadeBrush()
		{
			// The mask is an opaque black block as tall as the display, followed by at least 256
			// rows fading from opaque to transparent black.
			_gradientSize = Math.Max(256, _text.Resolution.Height);
			Bitmap lg = new Bitmap(_text.Resolution.Width, _text.Resolution.Height + _gradientSize);
			using (Graphics g = Graphics.FromImage(lg))
			{
				var lb = new LinearGradientBrush(
					new Rectangle(0, _text.Resolution.Height, lg.Width, _gradientSize),
					Color.FromArgb(255, 0, 0, 0),
					Color.FromArgb(0, 0, 0, 0),
					LinearGradientMode.Vertical);

				g.FillRectangle(Brushes.Black, new Rectangle(0, 0, lg.Width, _text.Resolution.Height));
				g.FillRectangle(lb, new Rectangle(0, _text.Resolution.Height, lg.Width, _gradientSize));
			}
			_bmpFade = lg;
		}
		public static String NAME = "Fade In - Up";
	}
}
