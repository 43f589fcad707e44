using System;
using System.Globalization;
using System.Windows.Data;

namespace ZensaTra.GuiComponents.Converter
{
    /// <summary>
    /// Casts without checking, so a null or non-bool value throws; works both ways since negation
    /// is its own inverse.
    /// </summary>
    public class BooleanToNegatedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
