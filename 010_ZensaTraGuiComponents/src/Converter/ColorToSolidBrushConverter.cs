/*
 * Turns a WPF or System.Drawing color into a SolidColorBrush for data binding, and turns such a
 * brush back into the color type the binding target asks for.
 */
namespace ZensaTra.GuiComponents.Converter
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Media;

	public class ColorToSolidBrushConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Color) {
				return new SolidColorBrush ((Color)value);
			} else if (value is System.Drawing.Color) {
				var c = (System.Drawing.Color)value;
				// Alpha and each channel are copied byte for byte, so a GDI color of (128, 255, 0,
				// 0) becomes a half-transparent red brush.
				return new SolidColorBrush (Color.FromArgb (c.A, c.R, c.G, c.B));
			} else {
				// Null or any other type yields UnsetValue, so the binding uses its fallback
				// value.
				return DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is SolidColorBrush) {
				// The result type follows targetType; other targets or non-solid brushes return
				// UnsetValue.
				if (targetType == typeof(Color)) {
					return ((SolidColorBrush)value).Color;
				} else if (targetType == typeof(System.Drawing.Color)) {
					var c = ((SolidColorBrush)value).Color;
					return System.Drawing.Color.FromArgb (c.A, c.R, c.G, c.B);
				}
			}
			return DependencyProperty.UnsetValue;
		}
	}
} 
