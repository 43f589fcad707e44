/*
 * WPF text box that edits a double exposed as Value and kept between Minimum and Maximum, with
 * parsed text rounded to multiples of Step. Typed characters are filtered one by one, the text is
 * parsed on every change and written into Value, and Return or losing focus re-parses it and
 * rewrites it with two decimals. Every write to Value, whether from text, wheel or binding, passes
 * through ValueChangedCallback, which clamps it and refreshes the text only while the box is not
 * focused, so typing is not overwritten mid-edit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZensaTra.GuiComponents.Numeric
{
    public class DoubleNumericTextBox : TextBox
    {
        public static DependencyProperty ValueProperty;
        public static DependencyProperty MinimumProperty;
        public static DependencyProperty MaximumProperty;
        

        public double Value
        {
            get => (double)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)this.GetValue(MinimumProperty);
            set => this.SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)this.GetValue(MaximumProperty);
            set => this.SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// The default step of 0.01 matches the two decimals used whenever the text is reformatted;
        /// it is a plain field, so it cannot be bound.
        /// </summary>
        private double _step = 0.01;
        public double Step
        {
            get => _step;
            set => _step = value;
        }

        // ***************************************************************************
        static DoubleNumericTextBox()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(double),
                                typeof(DoubleNumericTextBox));
            // The default bounds span the whole double range, so nothing is clamped until Minimum
            // or Maximum is set.
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double),
                                typeof(DoubleNumericTextBox), new PropertyMetadata(double.MinValue));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
                                typeof(DoubleNumericTextBox), new PropertyMetadata(double.MaxValue));

            // Value is registered without metadata and then given a 0.0 default, the clamping
            // callback and two-way binding by default, so a binding on Value writes back without
            // stating Mode=TwoWay.
            FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata(0.0);
            metaData.PropertyChangedCallback = new PropertyChangedCallback(ValueChangedCallback);
            metaData.BindsTwoWayByDefault = true;
            
            ValueProperty.OverrideMetadata(typeof(DoubleNumericTextBox), metaData);
        }

        public DoubleNumericTextBox()
        {
            // Copy, paste and cut report CanExecute false and drag-drop is off, so text arrives
            // only by typing, which OnPreviewTextInput filters, or through the wheel and Value.
            this.AllowDrop = false;
            this.CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Copy, null, CancelCommand));
            CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Paste, null, CancelCommand));
            CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Cut, null, CancelCommand));
        }

        private static void CancelCommand(object sender, CanExecuteRoutedEventArgs eArgs)
        {
            eArgs.CanExecute = false;
            eArgs.Handled = true;
        }


        /// <summary>
        /// Selecting everything on focus lets a typed number replace the old one.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            this.SelectAll();
            e.Handled = true;
            base.OnGotFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // get value of text and apply rounding to step size
                ValidateInput();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Handled input is dropped, so a composition with any character other than a digit,
            // sign or decimal separator never reaches the text; repeated separators or signs still
            // pass and are caught when parsing fails.
            e.Handled = !AreValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Walks up from the clicked element to its TextBox; if that box lacks keyboard focus it is
        /// focused and the click consumed, so caret placement does not undo the select-all from
        /// OnGotFocus.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            DependencyObject parent = e.OriginalSource as UIElement;

            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                TextBox textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Each wheel event moves Value by one Step, clamped by ValueChangedCallback, then
            // rewrites the text; Value 1.5 with Step 0.01 becomes 1.51.
            if (e.Delta > 0)
            {
                this.Value += this._step;
                this.Text = this.Value.ToString();
            }
            else if (e.Delta < 0)
            {
                this.Value -= this._step;
                this.Text = this.Value.ToString();
            }
            base.OnMouseWheel(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Every change, including ones made by code, is parsed; unparsable text leaves Value
            // untouched, and only a number that differs from Value is rounded and written, where
            // the callback clamps it.
            try
            {
                // a point is a decimal separator in every culture
                double newVal = double.Parse(NumericText.ForCurrentCulture(Text));
                if (newVal != Value)
                {
                    // With Step 0.01, text 1.237 gives 123.7, which rounds to 124, so Value
                    // becomes 1.24 while the focused text keeps 1.237 until Return or focus loss
                    // reformats it.
                    double roundedNewVal = Math.Round(newVal / _step) * _step;
                    Value = roundedNewVal;
                }
            }
            catch { /* illegal numeric format */ }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Checks each character alone against the current culture's signs and decimal separator
        /// and the invariant separator, so a point is accepted in any culture alongside the local
        /// separator.
        /// </summary>
        private bool AreValidNumericChars(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (s.Substring(i, 1) == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign
                    || s.Substring(i, 1) == System.Globalization.NumberFormatInfo.CurrentInfo.PositiveSign
                    || s.Substring(i, 1) == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator
                    || s.Substring(i, 1) == System.Globalization.NumberFormatInfo.InvariantInfo.NumberDecimalSeparator
                    || char.IsDigit(s[i])) continue;

                return false;
            }

            return true;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.ValidateInput();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Shared by Return, focus loss and initialisation: parses, rounds to Step, writes Value
        /// and rewrites the text with two decimals in the current culture; on a parse failure the
        /// text is restored from the current Value.
        /// </summary>
        private void ValidateInput()
        {
            try
            {
                // get value of text and apply rounding to step size
                double v = double.Parse(NumericText.ForCurrentCulture(this.Text));
                double vr = Math.Round(v / this._step) * this._step;
                this.Value = vr;
                // Value is read back after the write because the callback may have clamped it, so
                // 150 with Maximum 100 is shown as 100.00.
                this.Text = Value.ToString("F2");
            }
            catch
            {
                // invalid number in text field
                this.Text = this.Value.ToString("F2");
            }
        }

        /// <summary>
        /// Clamps the new value into Minimum and Maximum, with Minimum winning if the bounds cross.
        /// An out-of-range value is replaced by writing Value again, which re-enters this callback
        /// with the clamped value; an in-range value refreshes the text only when the box is not
        /// focused and the formatted string differs, avoiding needless OnTextChanged runs.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
        {
            DoubleNumericTextBox dnuTB = depObj as DoubleNumericTextBox;
            if (dnuTB != null)
            {
                double v = Math.Max(Math.Min((double)eArgs.NewValue, dnuTB.Maximum), dnuTB.Minimum);
                if (v != (double)eArgs.NewValue)
                {
                    dnuTB.Value = v;
                }
                else
                {
                    if (!dnuTB.IsFocused)
                    {
                        // refresh text if not focused
                        string newT = ((double)eArgs.NewValue).ToString("F2");
                        if (newT != dnuTB.Text)
                        {
                            dnuTB.Text = newT;
                        }
                    }
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs once XAML attributes are applied, so the initial text, or Value when that text
            // is not a number, is normalised to two decimals.
            this.ValidateInput();
        }
    }
}
