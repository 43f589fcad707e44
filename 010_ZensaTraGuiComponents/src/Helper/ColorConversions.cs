/*
 * Converts colours between RGB and HSV, with every HSV component in the 0 to 1 range, and turns a
 * point's angle around the origin into a hue. The two HSV-to-RGB methods share one sector
 * calculation and differ only in their output: a rounded byte array or a clamped, truncated WPF
 * Color. The two RGB-to-HSV methods differ only for black, where saturation is 0 in one and NaN in
 * the other.
 */
using System.Windows.Media;
using System;
using System.Windows;

namespace ZensaTra.GuiComponents.Helper
{
    internal static class ColorConversions
    {
        public static byte[] ConvertHSVToRGBAsBytes(double h, double s, double v)
        {
            // h times 6 picks one of six hue sectors, and f is the position within that sector.
            // For example, h 0.5, s 1, v 1 gives hi 3, f 0, v2 0, v3 1 and v4 0, so case 3 yields
            // RGB 0, 1, 1 (cyan).
            int hi = (int)Math.Floor(h * 6);
            double f = h * 6 - Math.Floor(h * 6);
            double v2 = v * (1 - s);
            double v3 = v * (1 - f * s);
            double v4 = v * (1 - (1 - f) * s);
            double r = 0;
            double g = 0;
            double b = 0;
            switch (hi)
            {
                case 0: r = v; g = v4; b = v2; break;
                case 1: r = v3; g = v; b = v2; break;
                case 2: r = v2; g = v; b = v4; break;
                case 3: r = v2; g = v3; b = v; break;
                case 4: r = v4; g = v2; b = v; break;
                case 5: r = v; g = v2; b = v3; break;
            }

            // Each channel is rounded to the nearest value, so 0.5 becomes 128.
            return new byte[] { (byte)Math.Round(r * 255), (byte)Math.Round(g * 255), (byte)Math.Round(b * 255) };
        }

        public static Color ConvertHSVToRGBAsColor(double h, double s, double v)
        {

            int hi = (int)Math.Floor(h * 6);
            double f = h * 6 - Math.Floor(h * 6);
            double v2 = v * (1 - s);
            double v3 = v * (1 - f * s);
            double v4 = v * (1 - (1 - f) * s);
            double r = 0;
            double g = 0;
            double b = 0;
            switch (hi)
            {
                case 0: r = v; g = v4; b = v2; break;
                case 1: r = v3; g = v; b = v2; break;
                case 2: r = v2; g = v; b = v4; break;
                case 3: r = v2; g = v3; b = v; break;
                case 4: r = v4; g = v2; b = v; break;
                case 5: r = v; g = v2; b = v3; break;
            }

            // Unlike the byte version, each channel is clamped to 0..255 and then truncated, so
            // 0.5 becomes 127.
            byte rr = (byte)Math.Min(255, Math.Max(0, (r * 255)));
            byte gg = (byte)Math.Min(255, Math.Max(0, (g * 255)));
            byte bb = (byte)Math.Min(255, Math.Max(0, (b * 255)));

            return Color.FromRgb(rr, gg, bb);

        }

        public static double[] ConvertRGBToHSVAsDoubles(Color col)
        {
            double r = (double)col.R / 255.0;
            double g = (double)col.G / 255.0;
            double b = (double)col.B / 255.0;
            double max = Math.Max(Math.Max(r, g), b);
            double min = Math.Min(Math.Min(r, g), b);

            double h = 0.0;
            // Greys, including black and white, have no defined hue and get 0.
            if (min == max)
            {
                h = 0.0;
            }
            else if (r == max)
            {
                // A red-dominant colour can give a negative hue. For example, RGB 255, 0, 255
                // gives (0 - 1) / 6 = -1/6, which the wrap below turns into 5/6.
                h = (g - b) / (6.0 * (max - min));
            }
            else if (g == max)
            {
                h = (2.0 + (b - r) / (max - min)) / 6.0;
            }
            else if (b == max)
            {
                h = (4.0 + (r - g) / (max - min)) / 6.0;
            }
            if (h < 0)
            {
                h += 1.0;

            }
            double s = 0.0;
            // Black has max 0, so saturation stays 0 instead of dividing by zero.
            if (max > 0.0)
            {
                s = (max - min) / max;
            }
            double v = max;

            return new double[] { h, s, v };
        }

        public static double[] ConvertRGBToHSVAsDoublesWithUndef(Color col)
        {
            double r = (double)col.R / 255.0;
            double g = (double)col.G / 255.0;
            double b = (double)col.B / 255.0;
            double max = Math.Max(Math.Max(r, g), b);
            double min = Math.Min(Math.Min(r, g), b);

            double h = 0.0;
            if (min == max)
            {
                h = 0.0;
            }
            else if (r == max)
            {
                h = (g - b) / (6.0 * (max - min));
            }
            else if (g == max)
            {
                h = (2.0 + (b - r) / (max - min)) / 6.0;
            }
            else if (b == max)
            {
                h = (4.0 + (r - g) / (max - min)) / 6.0;
            }
            if (h < 0)
            {
                h += 1.0;

            }
            double s = 0.0;
            // For black, saturation is NaN, which marks it as undefined rather than zero.
            if (max == 0.0)
            {
                s = Double.NaN;
            }
            else
            {
                s = (max - min) / max;
            }
            double v = max;

            return new double[] { h, s, v };
        }

        public static double HueFromCoordinates(int x, int y)
        {

            // Atan2's angle is shifted by π and divided by 2π, so (1, 0) gives 0.5 and (0, 1)
            // gives 0.75.
            double hue = (Math.Atan2(y, x) + Math.PI) / (2 * Math.PI);
            // On the negative x axis Atan2 returns π, which gives 1; subtracting 1 keeps the
            // result within [0, 1).
            if (y == 0 && x < 0)
            {
                hue = hue - 1.0;
            }
            return hue;
        }

        public static double HueFromCoordinates(Point pt)
        {
            // Coordinates are rounded with Math.Round's default to-even rule, so 2.5 becomes 2.
            return HueFromCoordinates((int)Math.Round(pt.X), (int)Math.Round(pt.Y));
        }
    }
}
