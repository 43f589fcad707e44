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
    /// Text box for double values. This functions in a robust way and can edit the main content of itself (value), reset its input text as required, and have a custom step
    /// and decimal place value.
    /// </summary>
    public class DoubleNumericDPTextBox : TextBox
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
        /// Dependency property for the decimal places.
        /// </summary>
        public static DependencyProperty DecimalPlacesProperty;
        /// <summary>
        /// Dependency property for the step.
        /// </summary>
        public static DependencyProperty StepProperty;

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
        /// <summary>
        /// Property for the applied number of decimal places.
        /// </summary>
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// The step for mouse wheel increase and decrease operations.
        /// </summary>
        public double Step
        { 
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
        #endregion
        
        #region Construction and Destruction
        /// <summary>
        /// Our static constructor for dependency properties.
        /// </summary>
        static DoubleNumericDPTextBox()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleNumericDPTextBox));                        
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleNumericDPTextBox), new PropertyMetadata(double.MinValue));
            // The defaults span the whole double range, and neither limit re-clamps Value when it
            // is changed.
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleNumericDPTextBox), new PropertyMetadata(double.MaxValue));


            // Must stay between 0 and 15, because the same count is passed to Math.Round, which
            // throws outside that range. The callback reformats the text as soon as it changes.
            DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(DoubleNumericDPTextBox), 
                new FrameworkPropertyMetadata(2, DecimalPlacesChangedCallback));
                                    
            // Used only by the mouse wheel; typed values are rounded to DecimalPlaces, not to this
            // step.
            StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(DoubleNumericDPTextBox), new PropertyMetadata(0.01));
            
            FrameworkPropertyMetadata valueMetadata;
            valueMetadata = new FrameworkPropertyMetadata(0.0);
            valueMetadata.PropertyChangedCallback = ValueChangedCallback;
            // Bindings on Value write back to their source without asking for TwoWay mode.
            valueMetadata.BindsTwoWayByDefault = true;
            
            // Override the metadata for the value so we can attach our callbacks.            
            ValueProperty.OverrideMetadata(typeof(DoubleNumericDPTextBox), valueMetadata);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DoubleNumericDPTextBox()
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
            // Any character other than digits, the current signs and decimal separator, or the
            // invariant decimal separator rejects the whole composition; an empty composition
            // passes.
            e.Handled = !AreValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Get focus on left button down. This is handled as the event is marked as handled in OnGotFocus() above
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A source that is not a UIElement gives null here, and the click passes on unchanged.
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
                    // Swallowing the focusing click keeps it from placing the caret, so the
                    // selection from OnGotFocus survives.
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
            // If we're moving up...
            if (e.Delta > 0)
            { 
                // Move yourself up a number
                if (Value + Step < Maximum)
                { 
                    // A step that would reach or pass the limit lands exactly on it: with Maximum
                    // 1, Step 0.05 and Value 0.99, the sum 1.04 is not below 1, so Value becomes
                    // 1. Downward steps stop on Minimum the same way. Repeated steps add
                    // floating-point error, which the formatting hides.
                    Value += Step;
                }
                else
                { 
                    Value = Maximum;
                }

                // The value callback leaves Text alone while the box has focus, so a wheel step
                // must write the text itself to be seen.
                Text = Value.ToString("F" + DecimalPlaces.ToString());
            }
            else if (e.Delta < 0)
            { 
                // Move yourself down a number
                if (Value - Step > Minimum)
                {
                    Value -= Step;
                }
                else
                {
                    Value = Minimum;
                }

                Text = Value.ToString("F" + DecimalPlaces.ToString());
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Handler for text changed events. 
        /// </summary>
        /// <param name="e">Data regarding the event.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // This runs on every text change; unparsable text such as "" or "-" leaves Value
            // unchanged. With two places, "1.23456" stores 1.23, and exact midpoints round to
            // even. The text itself is not rewritten here.
            double value = 0;

            // If the input text's valid. A point is a decimal separator in every culture.
            if (Double.TryParse(NumericText.ForCurrentCulture(Text), out value))
            { 
                // Round and cache the new value.
                Value = Math.Round(value, DecimalPlaces);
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
                Value = Math.Round(value, DecimalPlaces);
            }

            // Set the output text.
            Text = Value.ToString("F" + DecimalPlaces.ToString());            
        }

        /// <summary>
        /// Static generic callback to capture value changes, limit the application range and update the visible text accordingly.
        /// </summary>
        /// <param name="depObj">The dependency object calling the function.</param>
        /// <param name="eArgs">Event arguments specifically for the callback.</param>
        static private void ValueChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
        {
            DoubleNumericDPTextBox doubleNumericUpDown = depObj as DoubleNumericDPTextBox;

            if (doubleNumericUpDown != null)
            {
                // Cap the value between its minimum and maximum.
                var newValue = Math.Max(Math.Min((double)eArgs.NewValue, doubleNumericUpDown.Maximum), doubleNumericUpDown.Minimum);

                // Store this as the new value if so.
                if (newValue != (double)eArgs.NewValue)
                {
                    // Setting the clamped number re-enters this callback, which then passes the
                    // range check. While the box has focus only Value is clamped: with Maximum 10,
                    // typing "15" stores 10 but shows "15" until Enter or leaving the box turns it
                    // into "10.00". If Minimum exceeds Maximum, Minimum wins.
                    doubleNumericUpDown.Value = newValue;
                    return;
                }

                // If the text box isn't focused, update the text field.
                if (!doubleNumericUpDown.IsFocused)
                {
                    // Now check to see if this is a change to the original string as required. This prevents text box resets during typing.
                    var valueFormatted = ((double)eArgs.NewValue).ToString("F" + doubleNumericUpDown.DecimalPlaces.ToString());
                    // Writing identical text would raise TextChanged and round the value again.
                    if (valueFormatted != doubleNumericUpDown.Text)
                    {
                        doubleNumericUpDown.Text = valueFormatted;
                    }
                }
            }
        }

        /// <summary>
        /// Static generic callback to update the visible text as decimal changes.
        /// </summary>
        /// <param name="depObj">The dependency object calling the function.</param>
        /// <param name="eArgs">Event arguments specifically for the callback.</param>
        static private void DecimalPlacesChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
        {
            DoubleNumericDPTextBox doubleNumericUpDown = depObj as DoubleNumericDPTextBox;

            if (doubleNumericUpDown != null)
            { 
                // This runs even while the box has focus. The new text passes through
                // OnTextChanged, so reducing the places also rounds the stored Value: 1.2345 going
                // from four places to two becomes 1.23. Raising the count again does not bring the
                // lost digits back.
                doubleNumericUpDown.Text = doubleNumericUpDown.Value.ToString("F" + ((int)eArgs.NewValue).ToString());
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // This runs once markup properties are applied, so the box starts with Value formatted
            // to DecimalPlaces; unparsable text is replaced.
            ValidateInput();
        }
        #endregion
    }
}
