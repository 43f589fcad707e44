/*
 * Renders hue wheels as Bgra32 bitmaps. It visits each pixel of a square, takes the pixel's offset
 * from the centre, and converts a hue computed from those coordinates to RGB through
 * ColorConversions. CreateHSCircle paints a disc whose saturation grows with distance, and
 * CreateHCircle paints a ring at full saturation. Pixels outside the painted area get alpha 0 and
 * stay transparent.
 */
using ZensaTra.GuiComponents.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZensaTra.GuiComponents.ColorPicker
{
    internal class ColorRangeGenerator
    {
        /// <summary>
        /// Creates a circle bitmap with hue values from full angle/360 degrees (with positive x as base) and the saturation as radius
        /// </summary>
        /// <param name="diameter">the diameter/dimension of the created bitmap</param>
        /// <returns>a new BitmapSource with a rendered color circle</returns>
        internal static BitmapSource CreateHSCircle(int diameter)
        {
            // With an odd diameter, radius = diameter / 2 truncates, and the loops from -radius to
            // radius - 1 would no longer cover the whole buffer.
            if(diameter % 2 != 0) {
                throw new ArgumentOutOfRangeException("diameter", "diameter has to be an even number");
            }

            int radius = diameter/2;
            byte[] byteArray = new byte[diameter * diameter * 4];
            int i = 0;

            // Rows run top to bottom and i advances four bytes per pixel in row-major order,
            // matching the stride of diameter * 4. For diameter 256 the first pixel is (-128,
            // -128).
            for (int y = -radius; y < radius; y++)
            {
                for (int x = -radius; x < radius; x++)
                {
                    double hue = ColorConversions.HueFromCoordinates(x, y);
                    // Distance is divided by a fixed 128. For the 256-pixel bitmap the selector
                    // builds, the centre gets saturation 0, which is white at value 1, and the rim
                    // gets saturation 1.
                    double sat = (System.Math.Sqrt(x * x + y * y)) / ((double)128);
                    // Corner pixels such as (-128, -128) lie about 181 from the centre, which
                    // gives a saturation above 1, so they fall into the transparent branch.
                    if (sat <= 1)
                    {
                        byte[] res = ColorConversions.ConvertHSVToRGBAsBytes(hue, sat, 1.0);
                        // Bgra32 stores blue first, so the bytes are written in reverse of the
                        // labelled R, G, B order.
                        byteArray[i++] = res[2]; //B
                        byteArray[i++] = res[1]; //G
                        byteArray[i++] = res[0]; //R
                        byteArray[i++] = 255; //A
                    }
                    else
                    {
                        byteArray[i++] = 0; //B
                        byteArray[i++] = 0; //G
                        byteArray[i++] = 255; //R
                        byteArray[i++] = 0x00;
                    }
                }
            }

            return BitmapSource.Create(diameter, diameter, 96d, 96d, PixelFormats.Bgra32, null, byteArray, diameter * 4);
        }

        /// <summary>
        /// Paints a ring where the distance, rounded to an integer, lies in [radius - thickness,
        /// radius). For outerDiameter 200 and thickness 20, distances 80 to 99 are painted. A
        /// thickness at or above the radius fills the whole disc.
        /// </summary>
        internal static BitmapSource CreateHCircle(int outerDiameter, int thickness)
        {
            if(outerDiameter <= 0 || (outerDiameter % 2) != 0) {
                throw new ArgumentOutOfRangeException("outerDiameter", "diameter must be a positive even number");
            }
            if(thickness <= 0) {
                throw new ArgumentOutOfRangeException("thickness", "diameter must be a positive number");
            }

            int radius = outerDiameter/2;
            int i = 0;
            byte[] byteArray = new byte[outerDiameter * outerDiameter * 4];

            for (int y = -radius; y < radius; y++)
            {
                for (int x = -radius; x < radius; x++)
                {
                    double hue = ColorConversions.HueFromCoordinates(x, y);
                    int len = (int)System.Math.Round(System.Math.Sqrt(x * x + y * y));
                    if (len < radius && len >= (radius - thickness))
                    {
                        byte[] res = ColorConversions.ConvertHSVToRGBAsBytes(hue, 1.0, 1.0);
                        byteArray[i++] = res[2]; //B
                        byteArray[i++] = res[1]; //G
                        byteArray[i++] = res[0]; //R
                        byteArray[i++] = 255; // A
                    }
                    else
                    {
                        byteArray[i++] = 0; //B
                        byteArray[i++] = 0; //G
                        byteArray[i++] = 0; //R
                        byteArray[i++] = 0;
                    }
                }
            }

            return BitmapSource.Create(outerDiameter, outerDiameter, 96d, 96d, PixelFormats.Bgra32, null, byteArray, outerDiameter * 4);
        }
    }
}
