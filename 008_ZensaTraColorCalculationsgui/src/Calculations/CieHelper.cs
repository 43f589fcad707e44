/*
 * Keeps chromaticities inside the CIE 1931 xy diagram. The diagram is a closed polygon made of the
 * spectral locus table, with the purple line as the edge from its last point back to its first.
 * ClampToCie returns a point unchanged when IsInside finds it in the polygon. Otherwise it returns
 * the nearest point on any polygon edge.
 */
using System.Windows;

namespace ZensaTra.ColorCalculations
{
    public static class CieHelper
    {
        /// <summary>
        /// The spectral locus of the CIE 1931 standard observer, 380 nm to 700 nm in 5 nm steps
        /// (xy); the purple line joins its ends.
        /// </summary>
        private static readonly Point[] SPECTRAL_LOCUS =
        {
            new Point(0.1741, 0.0050), new Point(0.1740, 0.0050), new Point(0.1738, 0.0049), new Point(0.1736, 0.0049),
            new Point(0.1733, 0.0048), new Point(0.1730, 0.0048), new Point(0.1726, 0.0048), new Point(0.1721, 0.0048),
            new Point(0.1714, 0.0051), new Point(0.1703, 0.0058), new Point(0.1689, 0.0069), new Point(0.1669, 0.0086),
            new Point(0.1644, 0.0109), new Point(0.1611, 0.0138), new Point(0.1566, 0.0177), new Point(0.1510, 0.0227),
            new Point(0.1440, 0.0297), new Point(0.1355, 0.0399), new Point(0.1241, 0.0578), new Point(0.1096, 0.0868),
            new Point(0.0913, 0.1327), new Point(0.0687, 0.2007), new Point(0.0454, 0.2950), new Point(0.0235, 0.4127),
            new Point(0.0082, 0.5384), new Point(0.0039, 0.6548), new Point(0.0139, 0.7502), new Point(0.0389, 0.8120),
            new Point(0.0743, 0.8338), new Point(0.1142, 0.8262), new Point(0.1547, 0.8059), new Point(0.1929, 0.7816),
            new Point(0.2296, 0.7543), new Point(0.2658, 0.7243), new Point(0.3016, 0.6923), new Point(0.3373, 0.6589),
            new Point(0.3731, 0.6245), new Point(0.4087, 0.5896), new Point(0.4441, 0.5547), new Point(0.4788, 0.5202),
            new Point(0.5125, 0.4866), new Point(0.5448, 0.4544), new Point(0.5752, 0.4242), new Point(0.6029, 0.3965),
            new Point(0.6270, 0.3725), new Point(0.6482, 0.3514), new Point(0.6658, 0.3340), new Point(0.6801, 0.3197),
            new Point(0.6915, 0.3083), new Point(0.7006, 0.2993), new Point(0.7079, 0.2920), new Point(0.7140, 0.2859),
            new Point(0.7190, 0.2809), new Point(0.7230, 0.2770), new Point(0.7260, 0.2740), new Point(0.7283, 0.2717),
            new Point(0.7300, 0.2700), new Point(0.7311, 0.2689), new Point(0.7320, 0.2680), new Point(0.7327, 0.2673),
            new Point(0.7334, 0.2666), new Point(0.7340, 0.2660), new Point(0.7344, 0.2656), new Point(0.7346, 0.2654),
            new Point(0.7347, 0.2653),
        };

        /// <summary>
        /// The point itself where it lies inside the CIE 1931 chromaticity diagram, else the
        /// nearest point on its border.
        /// </summary>
        public static Point ClampToCie(Point xy)
        {
            if (IsInside(xy)) return xy;
            // If the point lies outside, it is at a finite distance from some edge, so the first
            // real candidate replaces this start value.
            Point nearest = SPECTRAL_LOCUS[0];
            double best = double.MaxValue;
            for (int i = 0; i < SPECTRAL_LOCUS.Length; i++)
            {
                // The modulo pairs the last point with the first, so the purple line is searched
                // too.
                Point a = SPECTRAL_LOCUS[i], b = SPECTRAL_LOCUS[(i + 1) % SPECTRAL_LOCUS.Length];
                Vector ab = b - a;
                // t is where xy projects onto the edge's line, in units of the edge. For a=(0,0),
                // b=(1,0) and xy=(2,1), t is 2. A zero-length edge gives t 0, which avoids
                // dividing by zero.
                double t = ab.LengthSquared > 0 ? Vector.Multiply(xy - a, ab) / ab.LengthSquared : 0;
                // Clamping t to [0, 1] keeps the candidate on the segment; in the example above, t
                // 2 becomes 1, so the candidate is b.
                Point candidate = a + ab * System.Math.Max(0, System.Math.Min(1, t));
                // Squared distances rank candidates the same way as true distances, with no square
                // root needed.
                double distance = (xy - candidate).LengthSquared;
                if (distance < best)
                {
                    best = distance;
                    nearest = candidate;
                }
            }
            return nearest;
        }

        private static bool IsInside(Point p)
        {
            bool inside = false;
            // This is the even-odd ray test. j trails i and starts at the last index, so the first
            // edge tested is the purple line.
            for (int i = 0, j = SPECTRAL_LOCUS.Length - 1; i < SPECTRAL_LOCUS.Length; j = i++)
            {
                Point a = SPECTRAL_LOCUS[i], b = SPECTRAL_LOCUS[j];
                // An edge counts only if it spans p's y and crosses to the right of p. The
                // spanning test excludes horizontal edges, so b.Y - a.Y is never zero here.
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
