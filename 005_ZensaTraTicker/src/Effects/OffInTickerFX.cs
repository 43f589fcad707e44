/*
 * Provides an in-effect with no frames: it reports zero steps and returns null from every
 * GetNextStep call, so nothing is drawn.
 */
using System;
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
	public class OffInTickerFX : InTickerFX
	{		
		public static String NAME = "Off";
		
		public OffInTickerFX(TickerText text)
			: base(text)
		{	
			
		}

		public override int StepCount
		{
			get { return 0; }
		}

		public override String Name
		{
			get { return NAME; }
		}
		
		public override Bitmap GetNextStep()
		{
			return null;
		}

		public override void Init()
		{

		}
	}
}
