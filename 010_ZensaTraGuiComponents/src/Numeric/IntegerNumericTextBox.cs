/*
 * Integer-only text box that keeps an int Value and its Text in step. Typed characters are
 * filtered to digits and signs, and each edit that parses is pushed into Value.
 * ValueChangedCallback clamps Value into Minimum..Maximum and rewrites Text only while the box
 * lacks focus, so Enter, losing focus and initialization call ValidateInput to show the committed
 * number. Clipboard commands and drag-drop are disabled, and the mouse wheel steps Value by one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZensaTra.GuiComponents.Numeric
{
    public class IntegerNumericTextBox : TextBox
    {
        #region DependencyProperties


        /// <summary>
        /// Registered without metadata; the static constructor overrides it for this type with
        /// default 0, the clamping callback and two-way binding.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerNumericTextBox));
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, (int)value);
        }

        /// <summary>
        /// Minimum and Maximum default to the full int range and have no change callback, so
        /// changing either does not re-clamp a Value already set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(IntegerNumericTextBox), new PropertyMetadata(int.MinValue));
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, (int)value);
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(int), typeof(IntegerNumericTextBox), new PropertyMetadata(int.MaxValue));
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, (int)value);
        }


        /// <summary>
        /// When true, typing a comma, period or slash moves focus to the next element instead of
        /// inserting the character.
        /// </summary>
        public static readonly DependencyProperty IsFocusMoveEnabledProperty = DependencyProperty.Register(nameof(IsFocusMoveEnabled), typeof(bool), typeof(IntegerNumericTextBox), new FrameworkPropertyMetadata(false));
        public bool IsFocusMoveEnabled
        {
            get => (bool)GetValue(IsFocusMoveEnabledProperty);
            set => SetValue(IsFocusMoveEnabledProperty, (bool)value);
        }


        #endregion DependencyProperties

        static IntegerNumericTextBox()
        {
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(0);
            metadata.PropertyChangedCallback = ValueChangedCallback;
            metadata.BindsTwoWayByDefault = true;
            ValueProperty.OverrideMetadata(typeof(IntegerNumericTextBox), metadata);
        }

        /// <summary>
        /// Using CancelCommand as the CanExecute handler makes copy, paste and cut unavailable, so
        /// text can only enter through the OnPreviewTextInput filter.
        /// </summary>
        public IntegerNumericTextBox()
        {
            AllowDrop = false;

            //disable Cut, Copy & Paste
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, null, CancelCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, null, CancelCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, null, CancelCommand));
        }

        private static void CancelCommand(object sender, CanExecuteRoutedEventArgs eArgs)
        {
            eArgs.CanExecute = false;
            eArgs.Handled = true;
        }

        /// <summary>
        /// Enter commits the typed text through ValidateInput; other keys pass through unchanged.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateInput();
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            SelectAll();
            e.Handled = true;
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Climbs the visual tree from the clicked element to the first TextBox; if that box lacks
        /// keyboard focus, it is focused and the click is marked handled, so the selection made by
        /// OnGotFocus is not replaced by a caret.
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



        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Rejects input that has anything but digits or the culture's sign characters, and any
            // input once Text already exceeds 9 characters; the length is checked before the new
            // text is added.
            e.Handled = !AreValidNumericChars(e.Text) || Text.Length > 9;
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Text is set directly because ValueChangedCallback skips the Text update while the box is
        /// focused.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Value < Maximum)
                    Value++;
                Text = Value.ToString();
            }
            else if (e.Delta < 0)
            {
                if (Value > Minimum)
                    Value--;
                Text = Value.ToString();
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// With Maximum 100, typing 150 sets Value to 150, which the callback clamps to 100 while
        /// Text still reads 150 until ValidateInput runs. Unparsable text, such as a lone minus
        /// sign, leaves Value unchanged.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            int val = 0;
            if (int.TryParse(Text, out val))
            {
                Value = val;
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Signs are allowed at any position, so 1-2 passes here but then fails int.TryParse. The
        /// focus move is queued on the Dispatcher and runs after this input event has finished.
        /// </summary>
        private bool AreValidNumericChars(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (s.Substring(i, 1) != System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign & s.Substring(i, 1) != System.Globalization.NumberFormatInfo.CurrentInfo.PositiveSign && !char.IsDigit(s[i]))
                {
                    if (s[i] == ',' || s[i] == '.' || s[i] == '/')
                    {
                        if (IsFocusMoveEnabled)
                        {
                            //If the Value was not changed we have to move the focus manually
                            Dispatcher.BeginInvoke((Action)(() => { MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); }));
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For range 0..10, a new value of 15 is reassigned as 10, which re-enters this callback in
        /// range. An in-range value is written to Text only when unfocused, so it never overwrites
        /// what is being typed.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
        {
            IntegerNumericTextBox textBox = depObj as IntegerNumericTextBox;

            if (textBox != null)
            {
                int val = Math.Max(Math.Min((int)eArgs.NewValue, textBox.Maximum), textBox.Minimum);

                if (val != (int)eArgs.NewValue)
                {
                    textBox.Value = val;
                }
                else if (!textBox.IsFocused)
                {
                    string txt = eArgs.NewValue.ToString();
                    if (txt != textBox.Text)
                        textBox.Text = txt;
                }
            }
        }

        /// <summary>
        /// Normalizes Text set in markup: parsable text becomes Value; otherwise Text shows the
        /// current Value, such as 0 for an empty box.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ValidateInput();
        }

        /// <summary>
        /// Text is always rewritten from Value, so unparsable text reverts to the last good number
        /// and out-of-range text shows the clamped one.
        /// </summary>
        private void ValidateInput()
        {
            int val = 0;
            if (int.TryParse(Text, out val))
            {
                Value = val;
            }
            Text = Value.ToString();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ValidateInput();
            base.OnLostFocus(e);
        }
    }
}
