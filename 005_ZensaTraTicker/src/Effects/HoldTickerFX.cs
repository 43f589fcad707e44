/*
 * Hold effects start with the text at its centred position, which the base constructor sets. The
 * "Off" effect has zero steps and returns null from its first GetNextStep, so it produces no
 * frames.
 */
using System.Drawing;

namespace ZensaTra.Ticker.Effects
{
    public abstract class HoldTickerFX : AbstractTickerFX
    {
        protected HoldTickerFX(TickerText text)
            : base(text)
        {
            _currentPos = text.CentralPosition;
        }
    }

    public class OffHoldTickerFX : HoldTickerFX
    {
        public static string NAME = "Off";

        public OffHoldTickerFX(TickerText text)
            : base(text)
        {
        }

        public override int StepCount
        {
            get { return 0; }
        }

        public override string Name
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
