/*
 * Spinner around the numericTB box: the up and down buttons add or subtract Step on
 * numericTB.Value, snapping to this control's Maximum or Minimum when a step would cross it. Focus
 * given to the control is passed on to numericTB. The control's own Value defaults to 10 and binds
 * two-way by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.GuiComponents.Numeric
{
    /// <summary>
    /// Interaction logic for IntegerNumericUpDown.xaml
    /// </summary>
    public partial class IntegerNumericUpDown : UserControl
    {
        #region DependencyProperties


        /// <summary>
        /// Amount added or subtracted per button click; defaults to 1.
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register(nameof(Step), typeof(int), typeof(IntegerNumericUpDown), new FrameworkPropertyMetadata(1));
        public int Step
        {
            get => (int)GetValue(StepProperty);
            set => SetValue(StepProperty, (int)value);
        }

        /// <summary>
        /// These bounds limit only the button steps here; numericTB clamps with its own Minimum and
        /// Maximum.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(IntegerNumericUpDown), new FrameworkPropertyMetadata(int.MinValue));
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, (int)value);
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(int), typeof(IntegerNumericUpDown), new FrameworkPropertyMetadata(int.MaxValue));
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, (int)value);
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerNumericUpDown));
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, (int)value);
        }


        public static readonly DependencyProperty IsFocusMoveEnabledProperty = DependencyProperty.Register(nameof(IsFocusMoveEnabled), typeof(bool), typeof(IntegerNumericUpDown), new FrameworkPropertyMetadata(false));
        public bool IsFocusMoveEnabled
        {
            get => (bool)GetValue(IsFocusMoveEnabledProperty);
            set => SetValue(IsFocusMoveEnabledProperty, (bool)value);
        }

        #endregion DependencyProperties

        /// <summary>
        /// Overrides the registered metadata for this type, so Value starts at 10 and bindings to
        /// it are two-way unless a binding states otherwise.
        /// </summary>
        static IntegerNumericUpDown()
        {
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(10);
            metadata.BindsTwoWayByDefault = true;
            ValueProperty.OverrideMetadata(typeof(IntegerNumericUpDown), metadata);
        }

        public IntegerNumericUpDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With Value 8, Step 5 and Maximum 10, the sum 13 exceeds the bound, so Value becomes 10;
        /// a step landing exactly on Maximum is taken as is.
        /// </summary>
        private void ButtonUpHandler(object sender, RoutedEventArgs e)
        {
            if (numericTB.Value + Step > Maximum)
                numericTB.Value = Maximum;
            else numericTB.Value += Step;
        }

        /// <summary>
        /// A step that would fall below Minimum lands on Minimum instead.
        /// </summary>
        private void ButtonDownHandler(object sender, RoutedEventArgs e)
        {
            if (numericTB.Value - Step < Minimum)
                numericTB.Value = Minimum;
            else numericTB.Value -= Step;
        }

        /// <summary>
        /// Forwards focus to the inner box, whose OnGotFocus then selects its whole text.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            numericTB.Focus();
            e.Handled = true;
            base.OnGotFocus(e);
        }
    }
}
