/*
 * A one-way binding converter that shows only the last path segment, so a full path ending in
 * report.txt displays report.txt. Any non-string value returns DependencyProperty.UnsetValue,
 * which lets the binding fall back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace ZensaTra.GuiComponents.Converter
{
    public class PathToFileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            if(path != null)
            {
                return Path.GetFileName(path);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
