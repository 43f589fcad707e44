/*
 * Converts between a bound enum value and a bool. The bool is true when the value equals the enum
 * member named by the converter's string parameter, and only true converts back to that member.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZensaTra.GuiComponents.Converter
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter as string;
            if (param == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // The name is parsed against the runtime type of the bound value, so the parameter
            // must name a member of that enum type.
            Object enumObj = Enum.Parse(value.GetType(), param);
            return enumObj.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter as string;
            if (param == null)
            {
                return DependencyProperty.UnsetValue;
            }
            bool? val = value as bool?;
            if (!val.HasValue)
            {
                return DependencyProperty.UnsetValue;
            }
            // False, null or a non-bool value gives UnsetValue, because false does not say which
            // member is meant.
            if (val.Value)
            {
                return Enum.Parse(targetType, param);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
