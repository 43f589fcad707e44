/*
 * Wraps an inner numeric box, numericTB, with up and down buttons that never change the value
 * themselves; they raise UpDownEvent so a subscriber can decide the new value. Button clicks and
 * the inner box's own UpDownEvent both go through FireUpDownEvent, which calls the subscribers and
 * then writes the event's NewValue back into numericTB. With no subscriber attached, clicks leave
 * the value as it is.
 */
using ZensaTra.GuiComponents;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.Numeric
{
	/// <summary>
	/// Interaktionslogik für DoubleNumericCallbackUpDown.xaml
	/// </summary>
	public partial class DoubleNumericCallbackUpDown : UserControl
	{
		#region depdencyproperties

		public static readonly DependencyProperty StepProperty =
			DependencyProperty.Register("Step", typeof(double), typeof(DoubleNumericCallbackUpDown),
				new FrameworkPropertyMetadata(1.0));

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleNumericCallbackUpDown),
				new FrameworkPropertyMetadata(double.MinValue));

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleNumericCallbackUpDown),
				new FrameworkPropertyMetadata(double.MaxValue));

		/// <summary>
		/// Registered without metadata; the static constructor below gives it a default of 1.0 and
		/// makes bindings on it two-way unless a binding says otherwise.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(DoubleNumericCallbackUpDown));

		public static readonly DependencyProperty RepeatDelayProperty =
			DependencyProperty.Register("RepeatDelay", typeof(int), typeof(DoubleNumericCallbackUpDown),
				new FrameworkPropertyMetadata(500));

		public static readonly DependencyProperty RepeatIntervalProperty =
			DependencyProperty.Register("RepeatInterval", typeof(int), typeof(DoubleNumericCallbackUpDown),
				new FrameworkPropertyMetadata(50));

		static DoubleNumericCallbackUpDown()
		{
			ValueProperty.OverrideMetadata(typeof(DoubleNumericCallbackUpDown),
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
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Stored as an int but exposed as a double, so the setter truncates: 120.7 is stored as
		/// 120.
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

		#endregion

		#region events

		public event EventHandler<DoubleNumericUpDownEventArgs> UpDownEvent;

		#endregion

		public DoubleNumericCallbackUpDown()
		{
			InitializeComponent();
			// Sends the inner box's own up/down requests down the same path as the buttons, so
			// subscribers see those too and their NewValue is written back.
			numericTB.UpDownEvent += (object sender, DoubleNumericUpDownEventArgs eArgs) => { FireUpDownEvent(eArgs); };
		}

		private void ButtonUpHandler(object sender, RoutedEventArgs e)
		{
			// true marks an up request; the arguments carry the inner box's current value, not
			// this control's Value.
			FireUpDownEvent(new DoubleNumericUpDownEventArgs(true, numericTB.Value));
		}

		private void ButtonDownHandler(object sender, RoutedEventArgs e)
		{
			FireUpDownEvent(new DoubleNumericUpDownEventArgs(false, numericTB.Value));
		}

		protected virtual void FireUpDownEvent(DoubleNumericUpDownEventArgs eArgs)
		{
			// Copying the delegate to a local keeps an unsubscribe between the null check and the
			// call from leaving it null.
			EventHandler<DoubleNumericUpDownEventArgs> handler = UpDownEvent;
			if (handler != null)
			{
				handler(this, eArgs);
				// Runs only after every subscriber has returned, so the inner box shows whatever
				// NewValue holds at that point.
				numericTB.Value = eArgs.NewValue;
				eArgs.IsHandled = true;
			}
		}
	}
}
