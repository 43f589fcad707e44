/*
 * Turns a host given as a string or an IPAddress into an http Uri with a trailing slash, but only
 * for bindings whose target type is exactly Uri. Any other input or target type returns
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Data;

namespace ZensaTra.GuiComponents.Converter
{
    public class UriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String stringValue = value as string;
            // Host names and IPv4 addresses are inserted unchanged. A string that does not form a
            // valid URI makes the Uri constructor throw UriFormatException.
            if(stringValue != null && targetType == typeof(Uri))
            {
                // an IPv6 address goes in square brackets
                return new Uri("http://" + (IPAddress.TryParse(stringValue, out IPAddress address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + stringValue + "]" : stringValue) + "/");
            }
            IPAddress ipValue = value as IPAddress;
            if(ipValue != null && targetType == typeof(Uri))
            {
                // Goes through the string branch, so an IPv6 IPAddress gets bracketed the same
                // way.
                return Convert(ipValue.ToString(), targetType, parameter, culture);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
