using System;
using System.Windows.Media.Imaging;

namespace ZensaTra.GuiComponents.ColorPicker
{
    /// <summary>
    /// Builds the Bgra32 bitmaps for the colour wheel, written row by row from the top left, four
    /// bytes per pixel.
    /// </summary>
    internal class ColorRangeGenerator
    {
        /// <summary>
        /// The centre sits at pixel (r, r), and an even diameter gives exactly diameter pixels per
        /// axis.
        /// </summary>
        internal static BitmapSource CreateHSCircle(int diameter)
        {
            if (diameter % 2 != 0)
            {
                throw new ArgumentOutOfRangeException("diameter", "diameter has to be an even number");
            }
            int r = diameter / 2;
            byte[] bytes = new byte[diameter * diameter * 4];
            int i = 0;
            for (int y = -r; y < r; y++)
            {
                for (int x = -r; x < r; x++)
                {
                    double hue = Helper.ColorConversions.HueFromCoordinates(x, y);

                    // Saturation is the distance divided by 128, so only a diameter of 256 makes
                    // the rim fully saturated.
                    double sat = Math.Sqrt((double)(x * x + y * y)) / 128.0;
                    if (sat <= 1.0)
                    {
                        // The bytes come back as R, G, B and are stored in reverse for Bgra32.
                        byte[] rgb = Helper.ColorConversions.ConvertHSVToRGBAsBytes(hue, sat, 1.0);
                        bytes[i++] = rgb[2]; // B
                        bytes[i++] = rgb[1]; // G
                        bytes[i++] = rgb[0]; // R
                        bytes[i++] = 255;
                    }
                    else
                    {
                        // Alpha 0 makes every pixel outside the disc fully transparent.
                        bytes[i++] = 0x00;
                        bytes[i++] = 0x00;
                        bytes[i++] = 0xFF;
                        bytes[i++] = 0x00;
                    }
                }
            }
            // The stride is four bytes per pixel times the width.
            BitmapSource bsHSCircle = BitmapSource.Create(diameter, diameter, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, bytes, diameter * 4);
            return bsHSCircle;
        }

        /// <summary>
        /// Draws a ring at full saturation and brightness; e.g. outerDiameter 100 and thickness 10
        /// colour the rounded distances 40 to 49.
        /// </summary>
        internal static BitmapSource CreateHCircle(int outerDiameter, int thickness)
        {
            if (outerDiameter <= 0 || outerDiameter % 2 != 0)
            {
                throw new ArgumentOutOfRangeException("outerDiameter", "diameter must be a positive even number");
            }
            if (thickness <= 0)
            {
                throw new ArgumentOutOfRangeException("thickness", "diameter must be a positive number");
            }
            int r = outerDiameter / 2;

            int i = 0;
            byte[] bytes = new byte[outerDiameter * outerDiameter * 4];
            for (int y = -r; y < r; y++)
            {
                for (int x = -r; x < r; x++)
                {
                    double hue = Helper.ColorConversions.HueFromCoordinates(x, y);
                    int dist = (int)Math.Round(Math.Sqrt((double)(x * x + y * y)));
                    if (dist < r && dist >= (r - thickness))
                    {
                        byte[] rgb = Helper.ColorConversions.ConvertHSVToRGBAsBytes(hue, 1.0, 1.0);
                        bytes[i++] = rgb[2]; // B
                        bytes[i++] = rgb[1]; // G
                        bytes[i++] = rgb[0]; // R
                        bytes[i++] = 255;
                    }
                    else
                    {
                        bytes[i++] = 0x00;
                        bytes[i++] = 0x00;
                        bytes[i++] = 0x00;
                        bytes[i++] = 0x00;
                    }
                }
            }
            BitmapSource bsHSCircle = BitmapSource.Create(outerDiameter, outerDiameter, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, bytes, outerDiameter * 4);
            return bsHSCircle;
        }
    }
}
