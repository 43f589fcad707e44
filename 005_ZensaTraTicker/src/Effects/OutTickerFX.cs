/*
 * Base for exit effects; drawing starts at the text's centred position.
 */
namespace ZensaTra.Ticker.Effects
{
    public abstract class OutTickerFX : AbstractTickerFX
    {
        public OutTickerFX(TickerText text) : base(text)
        {
            _currentPos = text.CentralPosition;
        }
    }
}
