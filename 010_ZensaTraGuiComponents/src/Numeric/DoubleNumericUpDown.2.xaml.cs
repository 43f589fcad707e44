namespace ZensaTra.GuiComponents.Numeric {
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for DoubleNumericUpDown.xaml
	/// </summary>
	public partial class DoubleNumericUpDown : UserControl
	{
        #region Dependency Properties
		public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(Double), typeof(DoubleNumericUpDown), new FrameworkPropertyMetadata(1.0));
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(Double), typeof(DoubleNumericUpDown), new FrameworkPropertyMetadata(Double.MinValue));
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(Double), typeof(DoubleNumericUpDown), new FrameworkPropertyMetadata(Double.MaxValue));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Double), typeof(DoubleNumericUpDown));
		/// <summary>
		/// RepeatDelay and RepeatInterval are in milliseconds, as RepeatButton.Delay and Interval
		/// expect.
		/// </summary>
		public static readonly DependencyProperty RepeatDelayProperty = DependencyProperty.Register("RepeatDelay", typeof(Int32), typeof(DoubleNumericUpDown), new FrameworkPropertyMetadata(500));
		public static readonly DependencyProperty RepeatIntervalProperty = DependencyProperty.Register("RepeatInterval", typeof(Int32), typeof(DoubleNumericUpDown), new FrameworkPropertyMetadata(50));

        public Double Step
        {
            get { return (Double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public Double Minimum
        {
            get { return (Double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public Double Maximum
        {
            get { return (Double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

		public Double Value
        {
            get { return (Double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

		/// <summary>
		/// Exposed as Double but stored as Int32; the setter truncates, so 2.7 becomes 2.
		/// </summary>
		public Double RepeatDelay
        {
            get { return (Int32)GetValue(RepeatDelayProperty); }
            set { SetValue(RepeatDelayProperty, (Int32)value); }
        }

		public Double RepeatInterval
        {
            get { return (Int32)GetValue(RepeatIntervalProperty); }
            set { SetValue(RepeatIntervalProperty, (Int32)value); }
        }
        #endregion
        
		/// <summary>
		/// This also changes the default of Value from 0 to 1.0 and makes it bind two-way by
		/// default.
		/// </summary>
		static DoubleNumericUpDown() 
		{
            // Damit der Wert im UI Designer im Design Modus angezeigt wird.
		    FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(1.0); 
            metadata.BindsTwoWayByDefault = true; 
            ValueProperty.OverrideMetadata (typeof(DoubleNumericUpDown), metadata);
        }

		public DoubleNumericUpDown() {
			InitializeComponent();
		}

		#region Eventhandler
		/// <summary>
		/// Steps the inner text box, whose Value is bound to this control's Value. Example: Value
		/// 9.5, Step 1, Maximum 10 gives 10 instead of 10.5.
		/// </summary>
		private void ButtonUpHandler(object sender, RoutedEventArgs e) {
            if (numericTB.Value + Step > Maximum) {
                numericTB.Value = Maximum;
            } else {
                numericTB.Value = numericTB.Value + Step;
            }
		}

		/// <summary>
		/// Example: Value 0.5, Step 1, Minimum 0 gives 0 instead of -0.5.
		/// </summary>
		private void ButtonDownHandler(object sender, RoutedEventArgs e)
		{
            if (numericTB.Value - Step < Minimum) {
                numericTB.Value = Minimum;
            } else {
                numericTB.Value = numericTB.Value - Step;
            }
		}
		#endregion
	}
} 
