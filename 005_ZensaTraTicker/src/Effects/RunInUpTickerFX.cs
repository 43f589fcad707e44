/*
 * Slides the text up from the bottom edge to its aligned row, moving it up by the step length
 * before drawing each frame, and returns null once it reaches or passes that row.
 */
using System;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
	public class RunInUpTickerFX : InTickerFX
	{		
		public static String NAME = "Run-In - Up";
		
		public RunInUpTickerFX(TickerText text)
			: base(text)
		{
            _currentPos = new Point(_text.CentralPosition.X, _text.Resolution.Height);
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
            // A zero Factor ends the effect at once, before the position is moved.
            if (Factor == 0) return null;

            _currentPos.Y -= this.StepLength();
            if (_currentPos.Y <= _text.CentralPosition.Y)
                return null;

            Bitmap bmp = new Bitmap(_text.Resolution.Width, _text.Resolution.Height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.DrawImageUnscaled(_text.TextBitmap, _currentPos);
            }
			return bmp;
		}

		public override void Init()
		{
            if (_multiplier > 1)
            {
                // With a multiplier above 1, the start distance is rounded down to a whole
                // multiple of it. For example, StepCount 37 and multiplier 5 give helper 7, so the
                // text starts 35 rows below its aligned row.
                int helper = StepCount/_multiplier;
                _currentPos = new Point(_text.CentralPosition.X, 
                    _text.CentralPosition.Y + helper*_multiplier);
            }
            else
                _currentPos = new Point(_text.CentralPosition.X, _text.Resolution.Height);
            
		}
	}
}
