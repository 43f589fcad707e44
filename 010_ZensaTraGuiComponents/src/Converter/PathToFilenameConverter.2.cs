using System;
using System.Windows.Data;
using System.IO;
using System.Windows;

namespace ZensaTra.GuiComponents.Converter
{
    /// <summary>
    /// One-way only, because ConvertBack throws.
    /// </summary>
    public class PathToFileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = value as string;
            // Null or non-string input yields UnsetValue, so the binding falls back to its
            // fallback or default value.
            if (val != null)
            {
                return Path.GetFileName(val);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
