using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZensaTra.GuiComponents.ColorPicker
{
	/// <summary>
	/// One colour slot of the ColorPicker, shown as a swatch. A slot with AllowDrop takes a colour
	/// dropped on it as "#AARRGGBB" text.
	/// </summary>
	public class ColorStore : ContentControl
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorStore),
			new FrameworkPropertyMetadata(Colors.Black, (d, e) => ((ColorStore)d)._swatch.Background = new SolidColorBrush((Color)e.NewValue)));

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		private readonly Border _swatch;

		public ColorStore()
		{
			_swatch = new Border
			{
				Width = 20,
				Height = 20,
				Margin = new Thickness(2),
				BorderBrush = Brushes.Gray,
				BorderThickness = new Thickness(1),
				Background = new SolidColorBrush(Color)
			};
			Content = _swatch;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			string text = e.Data.GetData(DataFormats.Text) as string;
			try
			{
				if (text != null) Color = (Color)ColorConverter.ConvertFromString(text);
			}
			catch (System.FormatException)
			{
				// text that is no colour is not taken
			}
		}
	}
}
