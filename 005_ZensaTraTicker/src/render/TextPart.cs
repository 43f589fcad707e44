/*
 * Holds one settable bitmap, StaticBitmap, with no further behaviour.
 */
using System.Drawing;

namespace ZensaTra.Ticker.render
{
    public class TextPart
    {
        public Bitmap StaticBitmap { get; set; }
    }
}
