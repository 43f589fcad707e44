/*
 * A text part holding only its pre-rendered bitmap.
 */
using System.Drawing;

namespace ZensaTra.Ticker.render
{
	public class StaticTextPart : TextPart
	{
		public StaticTextPart(Bitmap bmp)
		{
			StaticBitmap = bmp;
		}
	}
}
