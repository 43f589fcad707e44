/*
 * Tests the color math helpers: points on the Planckian locus and offsets from it, clamping into
 * the CIE 1931 diagram, and the gamma curve.
 */
using System;
using System.Windows;
using Xunit;
using ZensaTra.ColorCalculations;

namespace ZensaTra.Tests
{
    public class ColorCalculationsTests
    {
        /// <summary>
        /// Converts CIE 1931 xy to CIE 1960 uv, the plane in which Duv is a distance from the
        /// locus.
        /// </summary>
        private static (double u, double v) UV(Point xy)
        {
            double d = -2 * xy.X + 12 * xy.Y + 3;
            return (4 * xy.X / d, 6 * xy.Y / d);
        }

        [Fact]
        public void PlanckianPointsAndDuv()
        {
            Point p6500 = CCTHelper.ConvertCCTToCiePoint(6500).XY;
            Assert.Equal(0.3135, p6500.X, 3);
            Assert.Equal(0.3236, p6500.Y, 3);
            Point p2700 = CCTHelper.ConvertCCTToCiePoint(2700).XY;
            Assert.Equal(0.4599, p2700.X, 3);
            Assert.Equal(0.4106, p2700.Y, 3);

            var onLocus = UV(p6500);
            var above = UV(CCTHelper.ConvertCCTDUVToCiePoint(6500, 0.01).XY);
            var below = UV(CCTHelper.ConvertCCTDUVToCiePoint(6500, -0.01).XY);
            // A Duv of ±0.01 must lie 0.01 away in uv. Positive values lie above the locus (higher
            // v) and negative ones below it.
            Assert.Equal(0.01, Math.Sqrt(Math.Pow(above.u - onLocus.u, 2) + Math.Pow(above.v - onLocus.v, 2)), 4);
            Assert.True(above.v > onLocus.v);
            Assert.True(below.v < onLocus.v);
            Assert.Equal(0.01, Math.Sqrt(Math.Pow(below.u - onLocus.u, 2) + Math.Pow(below.v - onLocus.v, 2)), 4);
        }

        [Fact]
        public void ClampToCieKeepsInsidePointsAndMovesOthersOntoTheBorder()
        {
            Point white = new Point(0.3127, 0.329);
            Assert.Equal(white, CieHelper.ClampToCie(white));
            // These points lie beyond x + y = 1, left of x = 0, and below the line of purples.
            foreach (Point outside in new[] { new Point(0.8, 0.8), new Point(-0.1, 0.5), new Point(0.4, 0.05) })
            {
                Point clamped = CieHelper.ClampToCie(outside);
                Assert.NotEqual(outside, clamped);
                // Clamping is idempotent: a clamped point is already on or inside the border.
                Assert.Equal(clamped, CieHelper.ClampToCie(clamped));
                // a step further out leaves the diagram, a step inwards (towards white) stays in it
                Point inwards = clamped + (white - clamped) * 0.01;
                Assert.Equal(inwards, CieHelper.ClampToCie(inwards));
                Assert.NotEqual(clamped + (clamped - white) * 0.01, CieHelper.ClampToCie(clamped + (clamped - white) * 0.01));
            }
        }

        [Fact]
        public void GammaCurve()
        {
            // Both ends of the curve are fixed. In between, the result is the input to the power
            // gamma, so 0.5^2.2 ≈ 0.218.
            Assert.Equal(0, IntensityCurves.CalculateGamma(0, 2.2));
            Assert.Equal(1, IntensityCurves.CalculateGamma(1, 2.2));
            Assert.Equal(Math.Pow(0.5, 2.2), IntensityCurves.CalculateGamma(0.5, 2.2), 10);
        }
    }
}
