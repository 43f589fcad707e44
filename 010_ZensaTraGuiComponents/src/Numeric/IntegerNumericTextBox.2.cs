namespace ZensaTra.GuiComponents.Numeric {
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Threading;

	/// <summary>
	/// Text is rewritten from Value on Return, on losing focus and after initialisation.
	/// </summary>
	public class IntegerNumericTextBox : TextBox
	{
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Int32), typeof(IntegerNumericTextBox));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(Int32), typeof(IntegerNumericTextBox), new PropertyMetadata(Int32.MinValue));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(Int32), typeof(IntegerNumericTextBox), new PropertyMetadata(Int32.MaxValue));

		public static readonly DependencyProperty IsFocusMoveEnabledProperty = DependencyProperty.Register("IsFocusMoveEnabled", typeof(Boolean), typeof(IntegerNumericTextBox), new FrameworkPropertyMetadata(false));
		
		public Int32 Value
        {
            get { return (Int32)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

		public Int32 Minimum
        {
            get { return (Int32)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

		public Int32 Maximum
        {
            get { return (Int32)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

		public Boolean IsFocusMoveEnabled
        {
            get { return (Boolean)GetValue(IsFocusMoveEnabledProperty); }
            set { SetValue(IsFocusMoveEnabledProperty, value); }
        }

        /// <summary>
        /// Value is registered without metadata, so its default of 0, the clamping callback and
        /// two-way binding are added here.
        /// </summary>
        static IntegerNumericTextBox() {
            var metadata = new FrameworkPropertyMetadata((Int32)0); 
            metadata.PropertyChangedCallback = new PropertyChangedCallback(ValueChangedCallback); 
            metadata.BindsTwoWayByDefault = true;
            ValueProperty.OverrideMetadata (typeof(IntegerNumericTextBox), metadata);
        }

		public IntegerNumericTextBox()
		{
            // Drop and paste would insert text past the character filter in OnPreviewTextInput;
            // copy and cut are disabled as well.
            AllowDrop = false;
            CommandBindings.Add (new CommandBinding (ApplicationCommands.Copy, null, CancelCommand));
            CommandBindings.Add (new CommandBinding (ApplicationCommands.Paste, null, CancelCommand));
            CommandBindings.Add (new CommandBinding (ApplicationCommands.Cut, null, CancelCommand));
		}

        private static void CancelCommand (object sender, CanExecuteRoutedEventArgs eArgs) {
            eArgs.CanExecute = false;
            eArgs.Handled = true;
        }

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
			// Select the text in this control. When the user tabs from one text field to the next, 
			// the text is selected in a very intuitive manner.
			SelectAll();
			e.Handled = true;
			base.OnGotFocus(e);
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Find the TextBox 
			DependencyObject parent = e.OriginalSource as UIElement;
			while (parent != null && parent is TextBox == false)
				parent = VisualTreeHelper.GetParent(parent);

			if (parent != null)
			{
				var textBox = (TextBox)parent;
				if (!textBox.IsKeyboardFocusWithin) {
					// If the text box is not yet focussed, give it the focus and
					// stop further processing of this click event.
					textBox.Focus();
					// Handling the click keeps it from placing the caret, so the SelectAll from
					// OnGotFocus stays in effect.
					e.Handled = true;
				}
			}

			base.OnPreviewMouseLeftButtonDown(e);
		}

		/// <summary>
		/// With nine characters one more is still accepted, so typing stops at ten characters.
		/// </summary>
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			// Set Handled to true if the new characters are invalid or the text 
			// already holds more than nine characters. 
			e.Handled = !AreValidNumericChars(e.Text) || (Text.Length > 9);

		    base.OnPreviewTextInput(e);
		}

		protected override void OnMouseWheel (MouseWheelEventArgs e)
		{
            // Text is set explicitly because the value callback leaves Text alone while the box is
            // focused.
            if (e.Delta > 0) {
                Value += 1;
                Text = Value.ToString();
            } else if (e.Delta < 0) {
                Value -= 1;
                Text = Value.ToString();
            }
			base.OnMouseWheel(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
		    // Empty text, a lone sign or an out-of-range number leaves Value unchanged until
		    // ValidateInput runs.
		    try {
                Int32 newValue = Int32.Parse(Text);
                if (newValue != Value) {
                                    Value = newValue;
                            }
		    } catch {}
		    
			base.OnTextChanged(e);
		}

		private Boolean AreValidNumericChars(String s)
		{
			// Format validation — only allow numeric chars in the TextBox 
			for (Int32 i = 0; i < s.Length; i++) {
				// Check if we got an actual numeric char or a sign char
				if ((s.Substring(i, 1) != NumberFormatInfo.CurrentInfo.NegativeSign) && (s.Substring(i, 1) != NumberFormatInfo.CurrentInfo.PositiveSign) && (!Char.IsDigit(s[i]))) {
					// These separators are rejected like any other character but, when enabled,
					// move focus to the next control; BeginInvoke defers the move until this input
					// event is done.
					if (s[i] == ',' 
					    || s[i] == '.' 
					    || s[i] == '/') {
						if (IsFocusMoveEnabled) {
							Dispatcher.BeginInvoke(new Action(() => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next))));
						}
					}
					return false;
				}
			}
			return true;
		}

		private static void ValueChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
		{
			var intBox = depObj as IntegerNumericTextBox;
			if (intBox != null) {
				// Example: with Minimum 0 and Maximum 100, a new value of 150 becomes 100; setting
				// it re-enters this callback, which then updates Text.
				Int32 value = (Int32)Math.Max(Math.Min((Int32)eArgs.NewValue, intBox.Maximum), intBox.Minimum);
				if (value != (Int32)eArgs.NewValue) {
					intBox.Value = value;
				} else if (!intBox.IsFocused) {
                    // Only reached while not focused, so typing is never overwritten by the value
                    // it produced.
                    String valueStr = eArgs.NewValue.ToString();
                    if (valueStr != intBox.Text) {
				    	intBox.Text = valueStr;
				    }
				}
			}
		}

		protected override void OnInitialized (EventArgs e) {
		    base.OnInitialized(e);
            ValidateInput();
		}
		
		/// <summary>
		/// Example: with Maximum 100, text "250" sets Value to 100 and Text to "100"; unparseable
		/// text is replaced by the current Value.
		/// </summary>
		private void ValidateInput()
		{
            // Value im Text prüfen und falls ungültig, Text auf Value setzen
            try {
                var x = Int32.Parse(Text);
                Value = x;
                Text = Value.ToString();
            } catch {
                Text = Value.ToString();
            }
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
		    ValidateInput();
			base.OnLostFocus(e);
		}
	}
} 
