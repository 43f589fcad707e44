/*
 * Checks the colour-wheel helpers: a point given relative to the wheel centre becomes a hue
 * fraction from 0 to 1, and a hue with saturation and value becomes three RGB bytes.
 */
using System.Windows;
using Xunit;
using ZensaTra.GuiComponents.Helper;

namespace ZensaTra.Tests
{
    public class GuiComponentsTests
    {
        [Fact]
        public void WheelHueAndHsvToRgb()
        {
            // hue 0 lies left of the centre; right of it is 0.5, and the left edge wraps to 0
            Assert.Equal(0.5, ColorConversions.HueFromCoordinates(10, 0), 6);
            Assert.Equal(0.0, ColorConversions.HueFromCoordinates(-10, 0), 6);
            Assert.Equal(0.75, ColorConversions.HueFromCoordinates(new Point(0, 10)), 6);

            Assert.Equal(new byte[] { 255, 0, 0 }, ColorConversions.ConvertHSVToRGBAsBytes(ColorConversions.HueFromCoordinates(-10, 0), 1, 1));
            Assert.Equal(new byte[] { 0, 255, 0 }, ColorConversions.ConvertHSVToRGBAsBytes(1 / 3.0, 1, 1));
            Assert.Equal(new byte[] { 0, 0, 255 }, ColorConversions.ConvertHSVToRGBAsBytes(2 / 3.0, 1, 1));
            // The expected bytes show that channels are rounded, not cut off: value 0.5 gives
            // 127.5, which becomes 128, and hue 0.9583 puts blue at about 63.8, which becomes 64.
            Assert.Equal(new byte[] { 128, 128, 128 }, ColorConversions.ConvertHSVToRGBAsBytes(0.3, 0, 0.5));
            Assert.Equal(new byte[] { 255, 0, 64 }, ColorConversions.ConvertHSVToRGBAsBytes(0.9583, 1, 1));
        }
    }
}
