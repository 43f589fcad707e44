/*
 * Exit effect that does nothing: zero steps make UpdateTiming set factor 0 and FrameCount 0, and
 * GetNextStep always returns null. TickerEffects lists it first.
 */
using System;
using System.Drawing;


namespace ZensaTra.Ticker.Effects
{
    public class OffOutTickerFX : OutTickerFX
    {
        public static String NAME = "Off";

        public override int StepCount
        {
            get { return 0; }
        }

        public override String Name
        {
            get { return NAME; }
        }

        public OffOutTickerFX(TickerText text) : base(text)
        {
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
