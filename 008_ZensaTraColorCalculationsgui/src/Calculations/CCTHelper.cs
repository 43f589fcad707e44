using System;

namespace ZensaTra.ColorCalculations
{
    /// <summary>
    /// Correlated colour temperature: points on and beside the Planckian locus.
    /// </summary>
    public static class CCTHelper
    {
        /// <summary>
        /// The point on the Planckian locus, from Krystek's rational approximation of the locus in
        /// CIE 1960 uv (1000 K to 15000 K).
        /// </summary>
        public static CiePoint ConvertCCTToCiePoint(int cct)
        {
            PlanckianUV(cct, out double u, out double v);
            return FromUV(u, v);
        }

        /// <summary>
        /// The point at the distance duv from the Planckian locus along its normal in CIE 1960 uv;
        /// positive duv lies above the locus (towards green), negative below it.
        /// </summary>
        public static CiePoint ConvertCCTDUVToCiePoint(int cct, double duv)
        {
            PlanckianUV(cct, out double u, out double v);
            PlanckianUV(cct + 1, out double u1, out double v1);
            PlanckianUV(cct - 1, out double u0, out double v0);
            double du = u1 - u0, dv = v1 - v0;
            double length = Math.Sqrt(du * du + dv * dv);
            // the normal to the tangent (du, dv) that points to larger v
            double nu = -dv / length, nv = du / length;
            if (nv < 0) { nu = -nu; nv = -nv; }
            return FromUV(u + duv * nu, v + duv * nv);
        }

        private static void PlanckianUV(double t, out double u, out double v)
        {
            u = (0.860117757 + 1.54118254e-4 * t + 1.28641212e-7 * t * t) / (1 + 8.42420235e-4 * t + 7.08145163e-7 * t * t);
            v = (0.317398726 + 4.22806245e-5 * t + 4.20481691e-8 * t * t) / (1 - 2.89741816e-5 * t + 1.61456053e-7 * t * t);
        }

        /// <summary>CIE 1960 uv to CIE 1931 xy.</summary>
        private static CiePoint FromUV(double u, double v)
        {
            double d = 2 * u - 8 * v + 4;
            return new CiePoint(3 * u / d, 2 * v / d);
        }
    }
}
