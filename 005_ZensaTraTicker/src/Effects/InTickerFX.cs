/*
 * Common base for entry effects, listed by TickerEffects via reflection.
 */
namespace ZensaTra.Ticker.Effects
{
    public abstract class InTickerFX : AbstractTickerFX
    {
        protected InTickerFX(TickerText text)
            : base(text)
        {
        }
    }
}
