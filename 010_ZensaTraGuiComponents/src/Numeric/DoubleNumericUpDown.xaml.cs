/*
 * Numeric box whose up and down buttons change the inner numericTB's value by Step on each click,
 * clamped to Minimum and Maximum. No event is raised; the click handlers write the new value
 * directly. Value defaults to 1.0 and binds two-way by default through the metadata override in
 * the static constructor, while Minimum and Maximum default to the full double range, so without
 * limits set the clamping only matters at the extremes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.Numeric
{
	/// <summary>
	/// Interaktionslogik für DoubleNumericUpDown.xaml
	/// </summary>
	public partial class DoubleNumericUpDown : UserControl
	{
		#region depdencyproperties

		public static readonly DependencyProperty StepProperty =
			DependencyProperty.Register("Step", typeof(double), typeof(DoubleNumericUpDown), 
				new FrameworkPropertyMetadata(1.0));

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleNumericUpDown), 
				new FrameworkPropertyMetadata(double.MinValue));

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleNumericUpDown), 
				new FrameworkPropertyMetadata(double.MaxValue));

		/// <summary>
		/// Registered without metadata; the static constructor supplies the default of 1.0 and
		/// two-way binding for this owner type.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(DoubleNumericUpDown));

		public static readonly DependencyProperty RepeatDelayProperty =
			DependencyProperty.Register("RepeatDelay", typeof(int), typeof(DoubleNumericUpDown),
				new FrameworkPropertyMetadata(500));

		public static readonly DependencyProperty RepeatIntervalProperty =
			DependencyProperty.Register("RepeatInterval", typeof(int), typeof(DoubleNumericUpDown),
				new FrameworkPropertyMetadata(50));

		public static readonly DependencyProperty DecimalPlacesProperty =
			DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(DoubleNumericUpDown),
				new FrameworkPropertyMetadata(2));

		static DoubleNumericUpDown()
		{
			ValueProperty.OverrideMetadata(typeof(DoubleNumericUpDown),
				new FrameworkPropertyMetadata(1.0) { BindsTwoWayByDefault = true });
		}

		#endregion
		#region public properties

		public double Step
		{
			get { return (double)GetValue(StepProperty); }
			set { SetValue(StepProperty, value); }
		}

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public double Maximum
		{
			get { return (double) GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Stored as an int but exposed as a double, so the setter truncates: 120.7 becomes 120.
		/// </summary>
		public double RepeatDelay
		{
			get { return (int)GetValue(RepeatDelayProperty); }
			set { SetValue(RepeatDelayProperty, (int)value); }
		}

		public double RepeatInterval
		{
			get { return (int)GetValue(RepeatIntervalProperty); }
			set { SetValue(RepeatIntervalProperty, (int)value); }
		}

		public int DecimalPlaces
		{
			get { return (int)GetValue(DecimalPlacesProperty); }
			set { SetValue(DecimalPlacesProperty, value); }
		}

		#endregion

		public DoubleNumericUpDown()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Reads and writes numericTB.Value, not this control's Value property.
		/// </summary>
		private void ButtonUpHandler(object sender, RoutedEventArgs e)
		{
			// Clamps rather than refusing the step: with value 9.5, Step 1 and Maximum 10, 10.5
			// exceeds the limit, so the value becomes exactly 10, and further clicks leave it
			// there.
			if (numericTB.Value + Step > Maximum)
			{
				numericTB.Value = Maximum;
			}
			else
			{
				numericTB.Value += Step;
			}
		}

		private void ButtonDownHandler(object sender, RoutedEventArgs e)
		{
			// Mirrors the up case: value 0.5, Step 1 and Minimum 0 give -0.5, which is below the
			// limit, so the value is set to 0.
			if (numericTB.Value - Step < Minimum)
			{
				numericTB.Value = Minimum;
			}
			else
			{
				numericTB.Value -= Step;
			}
		}
	}
}
