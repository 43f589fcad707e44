using System;

namespace ZensaTra.ColorCalculations
{
    public static class IntensityCurves
    {
        /// <summary>
        /// The gamma intensity curve: x (0 to 1) to the power gamma.
        /// </summary>
        public static double CalculateGamma(double x, double gamma)
        {
            return Math.Pow(x, gamma);
        }
    }
}
