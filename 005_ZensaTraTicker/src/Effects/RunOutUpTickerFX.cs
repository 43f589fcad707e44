/*
 * Slides the text up from its aligned position until its bitmap has fully left the top edge. Each
 * frame is drawn before the text moves up by the step length.
 */
using System;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
	public class RunOutUpTickerFX : OutTickerFX
	{		
		public static String NAME = "Run-Out - Up";
		
		public RunOutUpTickerFX(TickerText text)
			: base(text)
		{
            _currentPos = _text.CentralPosition;
		}
		
		public override int StepCount
		{
			// This is the distance from the aligned row up to the row where the bitmap's bottom
			// passes the top edge, which is Y = -TextBitmap.Height.
			get { return _text.TextBitmap.Height+_text.CentralPosition.Y; }
		}

		public override String Name
		{
			get { return NAME; }
		}
		
		public override Bitmap GetNextStep()
        {
            if (_currentPos.Y <= -_text.TextBitmap.Height)
                return null;
			
            Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.DrawImageUnscaled(_text.TextBitmap, _currentPos);
            }
            _currentPos.Y -= this.StepLength();
			return bmp;
		}

		public override void Init()
		{
            _currentPos = _text.CentralPosition;
		}
	}
}
