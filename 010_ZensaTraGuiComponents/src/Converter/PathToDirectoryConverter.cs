/*
 * Binding converter that maps a file path string to its directory with Path.GetDirectoryName; only
 * one-way conversion works, since ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace ZensaTra.GuiComponents.Converter
{
    public class PathToDirectoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value as string;
            if (!string.IsNullOrEmpty(key))
            {
                return Path.GetDirectoryName(key);
            }
            else
            {
                // UnsetValue for a null, empty or non-string value makes the binding use its
                // fallback value instead.
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
