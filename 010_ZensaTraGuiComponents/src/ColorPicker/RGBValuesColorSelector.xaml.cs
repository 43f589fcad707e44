/*
 * A user control that keeps the public SelectedColor in step with three private byte properties
 * for red, green and blue. A change to any component rebuilds SelectedColor with Color.FromRgb,
 * and a change to SelectedColor writes its channels back into the components. WPF raises a change
 * callback only when a value actually differs, so this back-and-forth stops once both sides agree.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.ColorPicker
{
	/// <summary>
	/// Interaktionslogik für RGBValuesColorSelector.xaml
	/// </summary>
	public partial class RGBValuesColorSelector : UserControl
	{
		/// <summary>
		/// The default is opaque black, which matches the zero defaults of the three components, so
		/// both sides start out in agreement.
		/// </summary>
		public static DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(System.Windows.Media.Color), typeof(RGBValuesColorSelector), new PropertyMetadata(System.Windows.Media.Colors.Black, new PropertyChangedCallback(SelectedColorChanged)));

		private static DependencyProperty SelectedColorRProperty = DependencyProperty.Register("SelectedColorR", typeof(byte), typeof(RGBValuesColorSelector), new PropertyMetadata((byte)(0), new PropertyChangedCallback(ColorComponentChanged)));

		private static DependencyProperty SelectedColorGProperty = DependencyProperty.Register("SelectedColorG", typeof(byte), typeof(RGBValuesColorSelector), new PropertyMetadata((byte)(0), new PropertyChangedCallback(ColorComponentChanged)));

		private static DependencyProperty SelectedColorBProperty = DependencyProperty.Register("SelectedColorB", typeof(byte), typeof(RGBValuesColorSelector), new PropertyMetadata((byte)(0), new PropertyChangedCallback(ColorComponentChanged)));

		public System.Windows.Media.Color SelectedColor
		{
			get
			{
				return (System.Windows.Media.Color)GetValue(SelectedColorProperty);
			}
			set
			{
				this.SetValue(SelectedColorProperty, value);
			}
		}

		private byte SelectedColorR
		{
			get
			{
				return (byte)GetValue(SelectedColorRProperty);
			}
			set
			{
				this.SetValue(SelectedColorRProperty, value);
			}
		}

		private byte SelectedColorG
		{
			get
			{
				return (byte)GetValue(SelectedColorGProperty);
			}
			set
			{
				this.SetValue(SelectedColorGProperty, value);
			}
		}

		private byte SelectedColorB
		{
			get
			{
				return (byte)GetValue(SelectedColorBProperty);
			}
			set
			{
				this.SetValue(SelectedColorBProperty, value);
			}
		}

		public RGBValuesColorSelector()
		{
			this.InitializeComponent();
		}

		private static void ColorComponentChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
		{
			var sel = depObj as RGBValuesColorSelector;
			if (sel != null)
			{
				// FromRgb always sets alpha to 255, so the rebuilt color is opaque whatever alpha
				// SelectedColor had before.
				sel.SelectedColor = System.Windows.Media.Color.FromRgb(sel.SelectedColorR, sel.SelectedColorG, sel.SelectedColorB);
			}
		}

		private static void SelectedColorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
		{
			var sel = depObj as RGBValuesColorSelector;
			if ((sel != null) && (eArgs.NewValue is System.Windows.Media.Color))
			{
				System.Windows.Media.Color col = (System.Windows.Media.Color)eArgs.NewValue;
				// Each assignment below fires ColorComponentChanged at once, which rebuilds
				// SelectedColor from the channels set so far. For #80102030 set over black: R=0x10
				// gives #FF100000, then G gives #FF102000, then B gives #FF102030. The nested
				// callbacks change nothing further, so SelectedColor ends as opaque #FF102030.
				sel.SelectedColorR = col.R;
				sel.SelectedColorG = col.G;
				sel.SelectedColorB = col.B;
			}
		}

	}
}
