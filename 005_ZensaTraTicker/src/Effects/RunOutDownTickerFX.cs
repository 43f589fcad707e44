/*
 * Slides the text down from its aligned position until its top row reaches the bottom edge. It
 * draws before moving, so the first frame shows the text unmoved.
 */
using System;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
	public class RunOutDownTickerFX : OutTickerFX
	{		
		public static String NAME = "Run-Out - Down";
		
		public RunOutDownTickerFX(TickerText text)
			: base(text)
		{
            _currentPos = _text.CentralPosition;
		}

		public override int StepCount
		{
			get { return _text.Resolution.Height-_text.CentralPosition.Y; }
		}

		public override String Name
		{
			get { return NAME; }
		}
		
		public override Bitmap GetNextStep()
        {
            // Any Y at or past Resolution.Height ends the effect; the check comes before drawing,
            // so no frame is made at that position.
            if (_currentPos.Y >= _text.Resolution.Height)
                return null;
			
            Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.DrawImageUnscaled(_text.TextBitmap, _currentPos);
            }
            _currentPos.Y += this.StepLength();
			return bmp;
		}

		public override void Init()
		{
            _currentPos = _text.CentralPosition;
		}
	}
}
