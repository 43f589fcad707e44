using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZensaTra.GuiComponents.Numeric
{
    /// <summary>
    /// Text box for double values with a numeric up/down implementation that doesn't modify the value itself but fires an event instead. If the event isn't handled then
    /// the value of the up/down box is modified.
    /// </summary>
    public class DoubleNumericCallbackTextBox : TextBox
    {
        #region Design Time Properties
        /// <summary>
        /// Dependency property for the main value.
        /// </summary>
        public static DependencyProperty ValueProperty;
        /// <summary>
        /// Dependency property for the main value's minimum.
        /// </summary>
        public static DependencyProperty MinimumProperty;
        /// <summary>
        /// Dependency property for the main value's maximum.
        /// </summary>
        public static DependencyProperty MaximumProperty;
        /// <summary>
        /// Dependency property for the main value.
        /// </summary>
        public double Value 
        { 
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// The main value's minimum.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        /// <summary>
        /// The main value's maximum.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        #endregion

        #region Run Time Properties
        /// <summary>
        /// The step to which entered values are rounded.
        /// </summary>
        public double Step
        {
            // A plain field, not a dependency property, so it cannot be bound or styled. It must
            // be non-zero: a zero step turns every parsed number into NaN in the rounding below.
            get { return _step; }
            set { _step = value; }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// An argument providing containing up/down event for hooking.
        /// </summary>
        public event EventHandler<DoubleNumericUpDownEventArgs> UpDownEvent;
        #endregion

        #region Member Variables
        /// <summary>
        /// The step for increase and decrease operations.
        /// </summary>
        private double _step = 0.01;

        /// <summary>
        /// True while typed text sets Value, so the callback leaves the text being typed alone.
        /// </summary>
        private bool _typing;
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Our static constructor for dependency properties.
        /// </summary>
        static DoubleNumericCallbackTextBox()
        { 
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleNumericCallbackTextBox));
            // The defaults span the whole double range, so the clamp does nothing until a limit is
            // set. Neither limit has a change callback, so changing one later does not re-clamp
            // the current Value.
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleNumericCallbackTextBox), new PropertyMetadata(double.MinValue));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleNumericCallbackTextBox), new PropertyMetadata(double.MaxValue));

            FrameworkPropertyMetadata valueMetadata;
            valueMetadata = new FrameworkPropertyMetadata(0.0);
            valueMetadata.PropertyChangedCallback = ValueChangedCallback;
            // Bindings on Value write back to their source without asking for TwoWay mode.
            valueMetadata.BindsTwoWayByDefault = true;
            
            // Override the metadata for the value so we can attach our callbacks.            
            ValueProperty.OverrideMetadata(typeof(DoubleNumericCallbackTextBox), valueMetadata);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DoubleNumericCallbackTextBox()
        {
            // Disable drag and drop.
            AllowDrop = false;

            // Disable copy and paste.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, null, CancelCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, null, CancelCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, null, CancelCommand));
        }

        /// <summary>
        /// Render the command to not be executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eArgs"></param>
        static private void CancelCommand(object sender, CanExecuteRoutedEventArgs eArgs)
        {
            // With CanExecute false and the query handled, the command cannot run from its
            // keyboard shortcut or context menu either.
            eArgs.CanExecute = false;
            eArgs.Handled = true;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handler for got focus events.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Select all the texts.
            SelectAll();
            
            // Mark as handled to stop first-click events occurring.
            e.Handled = true;
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Handler for key presses.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Validate and return on enter.
            if (e.Key == Key.Return)
            {   
                ValidateInput();
                e.Handled = true;
            }            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Handler before incoming text is handled and modifies the content.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Digits, the current culture's signs and decimal separator, and the invariant decimal
            // separator pass. Any other character rejects the whole composition. Signs are allowed
            // anywhere, so "1-2" can be typed; it fails to parse and Value keeps its last number.
            e.Handled = !AreValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Get focus on left button down. This is handled as the event is marked as handled in OnGotFocus() above.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // OriginalSource may be a content element that is not a UIElement; the cast then gives
            // null and the click passes on unchanged.
            DependencyObject uiElement = e.OriginalSource as UIElement;

            // Climb up the tree until we find a text box and if it doesn't have focus already, focus it.
            while (uiElement != null && !(uiElement is TextBox))
                uiElement = VisualTreeHelper.GetParent(uiElement);
            if (uiElement != null)
            {
                TextBox textBox = (TextBox)uiElement;

                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and stop further processing of this click event.
                    textBox.Focus();
                    // Swallowing the focusing click stops it from placing the caret, so the
                    // selection made in OnGotFocus survives.
                    e.Handled = true;
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Mouse wheel event handler.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Get the current value.
            double currentValue = Value;
            
            // If we're moving up...
            if (e.Delta > 0)
            {
                DoubleNumericUpDownEventArgs upEvent;
               
                // If a handler sets IsHandled, Value is left alone and the handler owns the
                // change; otherwise NewValue from the arguments is applied.
                upEvent = new DoubleNumericUpDownEventArgs(true, currentValue);

                // Fire the up and down event.
                FireUpDownEvent(upEvent);

                // If it wasn't handled...
                if (!upEvent.IsHandled)
                {
                    // Move yourself up a number
                    Value = upEvent.NewValue;
                }
            }
            else if (e.Delta < 0)
            { 
                DoubleNumericUpDownEventArgs downEvent;

                downEvent = new DoubleNumericUpDownEventArgs(false, currentValue);

                FireUpDownEvent(downEvent);

                // If it wasn't handled...
                if (!downEvent.IsHandled)
                {
                    // Move yourself down a number
                    Value = downEvent.NewValue;
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Handler for text changed events. 
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // This runs on every text change, so Value follows typing. The number is snapped to a
            // multiple of the step, with midpoints rounding to even: with step 0.01, "1.234" gives
            // 123.4, rounded to 123, so Value is about 1.23. Text that does not parse, such as ""
            // or "-", leaves Value unchanged.
            double value = 0;

            // If the input text's valid. A point is a decimal separator in every culture.
            if (Double.TryParse(NumericText.ForCurrentCulture(Text), out value))
            {
                // Round and cache the new value.
                _typing = true;
                Value = Math.Round(value / _step) * _step;
                _typing = false;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Private function for seeing if a string is a valid character or string of characters for use within a number.
        /// </summary>
        /// <param name="s">The string to analyse.</param>
        /// <returns>True if valid, false otherwise.</returns>
        private bool AreValidNumericChars(string s)
        {
            // An empty string passes the loop and is accepted.
            for (int i = 0; i < s.Length; i++)
            {
                if (s.Substring(i, 1) != NumberFormatInfo.CurrentInfo.NegativeSign &&
                    s.Substring(i, 1) != NumberFormatInfo.CurrentInfo.PositiveSign &&
                    s.Substring(i, 1) != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator &&
                    s.Substring(i, 1) != NumberFormatInfo.InvariantInfo.NumberDecimalSeparator &&
                    !Char.IsDigit(s[i]))            
                    return false;                            
            }

            return true;
        }

        /// <summary>
        /// Lost focus event handler. Just re-validate on this.
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ValidateInput();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Reset the input according to the main values.
        /// </summary>
        private void ValidateInput()
        {
            // Try to get the value from stored string.
            double value = 0;
            
            // If the input text's valid.
            if (Double.TryParse(NumericText.ForCurrentCulture(Text), out value))
            {
                // Round and cache the new value.
                Value = Math.Round(value / _step) * _step;
            }


            // Set the output text.
            Text = Value.ToString("F2");            
        }

        /// <summary>
        /// Static generic callback to limit the value to its valid range and update the visible text.
        /// </summary>
        /// <param name="depObj">The dependency object calling the function.</param>
        /// <param name="eArgs">Event arguments specifically for the callback.</param>
        static private void ValueChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
        {
            var doubleNumericCallbackTextBox = depObj as DoubleNumericCallbackTextBox;

            if (doubleNumericCallbackTextBox != null)
            {
                // Cap the value between its minimum and maximum.
                var newValue = Math.Max(Math.Min((double)eArgs.NewValue, doubleNumericCallbackTextBox.Maximum), doubleNumericCallbackTextBox.Minimum);

                // Store this as the new value if so.
                if (newValue != (double)eArgs.NewValue)
                {
                    // Setting the clamped number re-enters this callback, which then formats the
                    // text; returning here stops the out-of-range number being shown. With Maximum
                    // 10, 12.5 becomes 10, shown as "10.00". If Minimum exceeds Maximum, Minimum
                    // wins: with limits 5 and 3, 4 becomes 5.
                    doubleNumericCallbackTextBox.Value = newValue;
                    return;
                }


                // Now check to see if this is a change to the original string as required.
                var valueFormatted = ((double)eArgs.NewValue).ToString("F2");
                // Writing identical text would raise TextChanged and round the value again. Text
                // being typed is formatted only when the box loses focus.
                if (!doubleNumericCallbackTextBox._typing && valueFormatted != doubleNumericCallbackTextBox.Text)
                {
                    doubleNumericCallbackTextBox.Text = valueFormatted;
                }
            }
        }

        /// <summary>
        /// Event wrapper for the UpDown event.
        /// </summary>
        /// <param name="eArgs">Arguments containing whether this was an increase for decrease event, and what the current value was.</param>
        protected virtual void FireUpDownEvent(DoubleNumericUpDownEventArgs eArgs)
        {
            // Copying the delegate stops a handler removed between the check and the call from
            // causing a null reference.
            var eventCopy = UpDownEvent;

            if (eventCopy != null)
                eventCopy(this, eArgs);
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // This runs once markup properties are applied, so the box starts with Value in two
            // decimals; unparsable text is replaced.
            ValidateInput();
        }
        #endregion
    }
}
