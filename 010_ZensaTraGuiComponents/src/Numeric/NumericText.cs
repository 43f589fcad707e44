using System.Globalization;

namespace ZensaTra.GuiComponents.Numeric
{
    /// <summary>
    /// The number boxes take a point as decimal separator in every culture, beside the culture's
    /// own separator.
    /// </summary>
    internal static class NumericText
    {
        /// <summary>
        /// The typed text with a point turned into the current culture's decimal separator, ready
        /// for a current-culture parse.
        /// </summary>
        internal static string ForCurrentCulture(string text)
        {
            return text.Replace(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
        }
    }
}
