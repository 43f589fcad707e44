using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZensaTra.GuiComponents.Numeric
{
    /// <summary>
    /// Represents a <see cref="IntegerNumericUpDown"/> where you can select an integer value by
    /// clicking on the up- or down-button, or by typing in the <see cref="IntegerNumericTextBox"/> directly.
    /// </summary>
    public partial class IntegerNumericUpDown : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the IntegerNumericUpDown class.
        /// </summary>
        public IntegerNumericUpDown()
        {
            InitializeComponent();
        }

        #endregion // Constructor

        #region Dependancy properties


        /// <summary>
        /// Gets or sets the amount to increment or decrement by.
        /// </summary>
        public int Step
        {
            get
            {
                return (int)GetValue(StepProperty);
            }
            set
            {
                SetValue(StepProperty, value);
            }
        }
        /// <summary>
        /// Amount added or subtracted per button click, 1 by default.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
          DependencyProperty.Register("Step",
           typeof(int), typeof(IntegerNumericUpDown),
           new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Gets or sets the smallest possible number that the user can provide.
        /// </summary>
        public int Minimum
        {
            get
            {
                return (int)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        /// <summary>
        /// The default int.MinValue means no lower limit unless one is set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
          DependencyProperty.Register("Minimum",
           typeof(int), typeof(IntegerNumericUpDown),
           new FrameworkPropertyMetadata(int.MinValue));

        /// <summary>
        /// Gets or sets the largest possible number that the user can provide.
        /// </summary>
        public int Maximum
        {
            get
            {
                return (int)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }
        /// <summary>
        /// The default int.MaxValue means no upper limit unless one is set.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
          DependencyProperty.Register("Maximum",
           typeof(int), typeof(IntegerNumericUpDown),
           new FrameworkPropertyMetadata(int.MaxValue));


        /// <summary>
        /// Gets or sets the value to display.
        /// </summary>
        /// <remarks>
        /// The <see cref="ValueProperty"/> is a two-way property. 
        ///</remarks>
        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// The default of 10 and two-way binding come from the override in the static constructor.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value",
           typeof(int), typeof(IntegerNumericUpDown));

        public bool IsFocusMoveEnabled
        {
            get { return (bool)GetValue(IsFocusMoveEnabledProperty); }
            set { SetValue(IsFocusMoveEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsFocusMoveEnabledProperty =
            DependencyProperty.Register("IsFocusMoveEnabled", typeof(bool), typeof(IntegerNumericUpDown),
                new FrameworkPropertyMetadata(false));


        #endregion // Dependancy properties

        #region Windows events

        static IntegerNumericUpDown()
        {

            var valPropMeta = new FrameworkPropertyMetadata(10);
            // Lets outer bindings on Value write back without setting Mode=TwoWay.
            valPropMeta.BindsTwoWayByDefault = true;
            ValueProperty.OverrideMetadata(typeof(IntegerNumericUpDown), valPropMeta);
        }

        #endregion

        #region Private event Handler

        /// <summary>
        /// Changes go to the inner text box, whose two-way binding carries them to Value. Clamps to
        /// Maximum: with Maximum 10, Step 3 and Value 9 the result is 10.
        /// </summary>
        private void ButtonUpHandler(object sender, RoutedEventArgs e)
        {
            if ((numericTB.Value + Step) > Maximum)
            {
                numericTB.Value = Maximum;
            }
            else
            {
                numericTB.Value += Step;
            }
        }

        /// <summary>
        /// Clamps to Minimum the same way; e.g. Minimum 0, Step 3 and Value 1 give 0.
        /// </summary>
        private void ButtonDownHandler(object sender, RoutedEventArgs e)
        {
            if ((numericTB.Value - Step) < Minimum)
            {
                numericTB.Value = Minimum;
            }
            else
            {
                numericTB.Value -= Step;
            }
        }

        /// <summary>
        /// Focus on the control is passed to the inner text box so typing goes straight there, and
        /// the event is marked handled before the base call.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            numericTB.Focus();
            e.Handled = true;
            base.OnGotFocus(e);
        }

        #endregion
    }
}
