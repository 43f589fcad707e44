using System.Windows;

namespace ZensaTra.ColorCalculations
{
    /// <summary>
    /// A chromaticity in the CIE 1931 xy diagram.
    /// </summary>
    public class CiePoint
    {
        public Point XY { get; }

        public CiePoint(double x, double y)
        {
            XY = new Point(x, y);
        }

        public override string ToString() => XY.ToString();
    }
}
