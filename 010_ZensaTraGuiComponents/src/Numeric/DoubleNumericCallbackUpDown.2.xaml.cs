using System;
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.Numeric
{
    public partial class DoubleNumericCallbackUpDown : UserControl
    {
        public static readonly DependencyProperty StepProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty RepeatDelayProperty;
        public static readonly DependencyProperty RepeatIntervalProperty;
        
        public double Step
        {
            get => (double)this.GetValue(StepProperty);
            set => this.SetValue(StepProperty, value);
        }

        public double Minimum
        {
            get => (double)this.GetValue(MinimumProperty);
            set => this.SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get { return (double)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Stored as int, so a fractional double is truncated on set, e.g. 250.9 becomes 250 ms.
        /// </summary>
        public double RepeatDelay
        {
            get { return (int)this.GetValue(RepeatDelayProperty); }
            set { this.SetValue(RepeatDelayProperty, (int)value); }
        }

        public double RepeatInterval
        {
            get { return (int)this.GetValue(RepeatIntervalProperty); }
            set { this.SetValue(RepeatIntervalProperty, (int)value); }
        }

        /// <summary>
        /// Handlers decide the new value by setting NewValue; the control itself never applies
        /// Step, Minimum or Maximum when stepping.
        /// </summary>
        public event EventHandler<DoubleNumericUpDownEventArgs> UpDownEvent;

        static DoubleNumericCallbackUpDown()
        {
            StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(DoubleNumericCallbackUpDown),
                               new FrameworkPropertyMetadata((double)1.0));

            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleNumericCallbackUpDown),
                               new FrameworkPropertyMetadata(double.MinValue));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleNumericCallbackUpDown),
                               new FrameworkPropertyMetadata(double.MaxValue));
            ValueProperty = DependencyProperty.Register("Value", typeof(double),
                               typeof(DoubleNumericCallbackUpDown));
            RepeatDelayProperty = DependencyProperty.Register("RepeatDelay", typeof(int),
                               typeof(DoubleNumericCallbackUpDown), new FrameworkPropertyMetadata(500));
            RepeatIntervalProperty = DependencyProperty.Register("RepeatInterval", typeof(int),
                               typeof(DoubleNumericCallbackUpDown), new FrameworkPropertyMetadata(50));

            // Overrides the default to 1.0 and makes Value bind two-way without needing
            // Mode=TwoWay in XAML.
            FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata(1.0);
            metaData.BindsTwoWayByDefault = true;

            ValueProperty.OverrideMetadata(typeof(DoubleNumericCallbackUpDown), metaData);
        }

        // ****************************************************************
        public DoubleNumericCallbackUpDown()
        {
            InitializeComponent();

            // Mouse-wheel and keyboard steps raised inside the text box go through the same path
            // as the buttons.
            this.numericTB.UpDownEvent += 
                (object sender, DoubleNumericUpDownEventArgs eArgs) =>
                    this.FireUpDownEvent(eArgs);
        }

        #region Event-Handling

        private void ButtonUpHandler(object sender, RoutedEventArgs e)
        {
            this.FireUpDownEvent(new DoubleNumericUpDownEventArgs(
                    DoubleNumericUpDownEventArgs.DIRECTION_UP,
                    this.numericTB.Value));
        }

        private void ButtonDownHandler(object sender, RoutedEventArgs e)
        {
            this.FireUpDownEvent(new DoubleNumericUpDownEventArgs(
                    DoubleNumericUpDownEventArgs.DIRECTION_DOWN,
                    this.numericTB.Value));
        }


        /// <summary>
        /// With no subscriber nothing changes: the value is only written back after a handler has
        /// run.
        /// </summary>
        protected virtual void FireUpDownEvent(DoubleNumericUpDownEventArgs eArgs)
        {
            var handler = this.UpDownEvent;
            if (handler != null)
            {
                handler(this, eArgs);
                // Written back unconditionally, so a handler that leaves NewValue alone keeps the
                // old value.
                this.numericTB.Value = eArgs.NewValue;
                eArgs.IsHandled = true;
            }
        }

        #endregion
    }
}
