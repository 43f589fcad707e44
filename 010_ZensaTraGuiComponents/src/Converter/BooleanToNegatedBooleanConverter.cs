/*
 * Inverts a bool in both binding directions; a null or non-bool value throws on the cast instead
 * of being converted.
 */
using System.Globalization;
using System.Windows.Data;

namespace ZensaTra.GuiComponents.Converter
{
    public class BooleanToNegatedBooleanConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
