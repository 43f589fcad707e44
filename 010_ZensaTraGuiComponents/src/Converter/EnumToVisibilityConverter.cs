/*
 * Shows an element only when the bound enum value equals the member named by the converter's
 * string parameter. Equal gives Visible; anything else gives Collapsed, which also frees the
 * element's layout space. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;



namespace ZensaTra.GuiComponents.Converter
{
    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter as string;
            if (param == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // The parameter is parsed against the bound value's own enum type.
            Object enumObj = Enum.Parse(value.GetType(), param);
            if (enumObj.Equals(value))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // there is no way to convert back!
            return DependencyProperty.UnsetValue;
        }
    }
}
