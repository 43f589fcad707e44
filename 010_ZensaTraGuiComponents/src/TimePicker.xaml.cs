/*
 * Code-behind of a two-box hour and minute editor. Buttons, arrow keys and the mouse wheel step a
 * box with wrap-around, a minute rollover carrying into or borrowing from the hour; typing is
 * limited to two digits per box, and leaving a box caps and pads it. Time is read and written only
 * through the boxes' text, with no separate stored value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZensaTra.GuiComponents
{
    public partial class TimePicker : UserControl
    {
        #region Properties

        /// <summary>
        /// Reading uses int.Parse, which throws on empty or non-numeric text, so it relies on
        /// LostFocusHandler having normalised both boxes; writing keeps only Hours and Minutes, so
        /// 1.02:03:04 shows 02 and 03.
        /// </summary>
        public TimeSpan Time
        {
            get => new TimeSpan(int.Parse(tbHour.Text), int.Parse(tbMinute.Text), 0);
            set
            {
                tbHour.Text = $"{value.Hours:00}";
                tbMinute.Text = $"{value.Minutes:00}";
            }
        }

        #endregion

        // ********************************************************************
        public TimePicker()
        {
            InitializeComponent();
        }

        #region event handler

        /// <summary>
        /// A button steps the hour only while the hour box is focused; in every other case the
        /// minute box is stepped.
        /// </summary>
        void ButtonUpHandler(object sender, RoutedEventArgs e)
        {
            if (tbHour.IsFocused) Increase(tbHour);
            else Increase(tbMinute);
        }

        void ButtonDownHandler(object sender, RoutedEventArgs e)
        {
            if (tbHour.IsFocused) Decrease(tbHour);
            else Decrease(tbMinute);
        }

        /// <summary>
        /// Hours wrap from 23 to 00; a minute past 59 wraps to 00 and carries one hour, so 09:59
        /// gives 10:00 and 23:59 gives 00:00.
        /// </summary>
        void Increase(TextBox tb)
        {
            // An emptied or pasted box counts as 00, as on leaving it.
            int.TryParse(tb.Text, out int val);
            if (tb == tbHour)
            {
                val++;
                if (val > 23) val = 0;
                tbHour.Text = $"{val:00}";
            }
            else if (tb == tbMinute)
            {
                val++;
                if (val > 59)
                {
                    val = 0;
                    int.TryParse(tbHour.Text, out int valHour);
                    valHour++;
                    if (valHour > 23) valHour = 0;
                    tbHour.Text = $"{valHour:00}";
                }
                tbMinute.Text = $"{val:00}";
            }
        }

        /// <summary>
        /// Mirror of Increase: hours wrap from 00 to 23 and minute 00 wraps to 59 borrowing one
        /// hour, so 00:00 gives 23:59.
        /// </summary>
        private void Decrease(TextBox tb)
        {
            // An emptied or pasted box counts as 00, as on leaving it.
            int.TryParse(tb.Text, out int val);
            if (tb == tbHour)
            {
                val--;
                if (val < 0) val = 23;
                tbHour.Text = $"{val:00}";
            }
            else if (tb == tbMinute)
            {
                val--;
                if (val < 0)
                {
                    val = 59;
                    int.TryParse(tbHour.Text, out int valHour);
                    valHour--;
                    if (valHour < 0) valHour = 23;
                    tbHour.Text = $"{valHour:00}";
                }
                tbMinute.Text = $"{val:00}";
            }
        }

        /// <summary>
        /// Selecting all on focus lets two typed digits replace the value despite the two-character
        /// limit in RestrictTextInput.
        /// </summary>
        void GotFocusHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null) tb.SelectAll();
        }

        /// <summary>
        /// The first click on an unfocused box focuses it and is swallowed, so caret placement does
        /// not undo the select-all from GotFocusHandler.
        /// </summary>
        void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parent = e.OriginalSource as UIElement;

            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        void RestrictTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Non-digits are refused, and a box already holding two characters refuses more
                // unless a selection is being replaced; with 12 and no selection a typed 3 is
                // ignored.
                e.Handled = !AreValidNumericChars(e.Text)
                            || (tb.Text.Length > 1 && tb.SelectionLength == 0);
            }

            base.OnPreviewTextInput(e);
        }

        static bool AreValidNumericChars(string s)
        {
            for (int i = 0; i < s.Length; i++)
                if (!char.IsDigit(s[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Right at the end of the hour text jumps to the minute box, Left at the start of either
        /// box jumps to the hour box, and Up and Down step the box without marking the key handled.
        /// </summary>
        void KeyDownTBHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    if (sender == tbHour)
                    {
                        var tb = (TextBox)sender;
                        if (tb.CaretIndex == tb.Text.Length)
                        {
                            tbMinute.Focus();
                            e.Handled = true;
                            break;
                        }
                    }
                    break;
                case Key.Left:
                    {
                        var tb = (TextBox)sender;
                        if (tb.CaretIndex == 0)
                        {
                            tbHour.Focus();
                            e.Handled = true;
                            break;
                        }
                    }
                    break;
                case Key.Up:
                    if (sender is TextBox) Increase((TextBox)sender);
                    break;
                case Key.Down:
                    if (sender is TextBox) Decrease((TextBox)sender);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Caps the number at 23 or 59 and pads it to two digits, while empty, non-numeric or
        /// overflowing text becomes 00, so 7 becomes 07 and minute 75 becomes 59; any other sender
        /// leaves topValue 0 and nothing happens.
        /// </summary>
        private void LostFocusHandler(object sender, RoutedEventArgs e)
        {
            int topValue = 0;
            if (sender == tbHour) topValue = 23;
            else if (sender == tbMinute) topValue = 59;
            if (topValue > 0)
            {
                TextBox tb = (TextBox)sender;
                int val = 0;
                try
                {
                    val = int.Parse(tb.Text);
                    val = Math.Min(val, topValue);
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                finally
                {
                    tb.Text = $"{val:00}";
                }
            }
        }

        void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Each wheel event steps the sending box by one unit, whatever the size of Delta.
            if (e.Delta > 0) Increase(tb);
            else if (e.Delta < 0) Decrease(tb);
        }

        #endregion
    }
}
