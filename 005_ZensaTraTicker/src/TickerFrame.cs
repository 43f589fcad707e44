/*
 * Pairs a rendered frame bitmap with its time; only this assembly can create one, and both values
 * are fixed after construction.
 */
using System.Drawing;

namespace ZensaTra.Ticker
{
    public class TickerFrame
    {
        internal TickerFrame(Bitmap bmp, double time)
        {
            FrameBitmap = bmp;
            FrameTime = time;
        }

        public Bitmap FrameBitmap { get; private set; }

        public double FrameTime { get; private set; }
    }
}
