/*
 * Holds the text still: Init renders it once at its aligned position, and GetNextStep returns that
 * same bitmap until _divider calls have passed.
 */
using System;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
	public class SimpleHoldTickerFX : HoldTickerFX
	{		
		public static String NAME = "Just Hold";

		private Bitmap _singleBmp;
		private int _copyCount;
		
		public SimpleHoldTickerFX(TickerText text)
			: base(text)
		{	
			
		}

		public override int StepCount
		{
			get { return 1; }
		}

		public override String Name
		{
			get { return NAME; }
		}

		public override Bitmap GetNextStep()
		{
			_copyCount++;
			// With _divider at 3, calls one to three return the frame and the fourth returns null;
			// Init must run again to restart the count.
			if (_copyCount > _divider)
				return null;
			return _singleBmp;
		}

		public override void Init()
		{
            Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.DrawImageUnscaled(_text.TextBitmap, _text.CentralPosition);
            }
            _singleBmp = bmp;	
			
			_copyCount = 0;
		}
	}
}
