/*
 * A TextBox that ignores a single left click until it has focus. Return moves focus to a
 * configured element, and empty text becomes a placeholder when focus leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZensaTra.GuiComponents.Helper;

namespace ZensaTra.GuiComponents
{
	/// <summary>
	/// Interaction logic for EditableTextBox.xaml
	/// </summary>
	public partial class EditableTextBox : TextBox
	{
		public static readonly DependencyProperty UnFocusUIElementProperty =
			DependencyProperty.Register("UnFocusUIElement", typeof(UIElement), typeof(EditableTextBox));
		public UIElement UnFocusUIElement
		{
			get { return (UIElement)GetValue(UnFocusUIElementProperty); }
			set { SetValue(UnFocusUIElementProperty, value); }
		}
		private string _sEmpty = "- empty -";
		public string EmptyString
		{
			get { return _sEmpty; }
			set { _sEmpty = value; }
		}

		public EditableTextBox()
		{
			this.InitializeComponent();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// When the box is enabled, a left click reaches TextBox only if the box already
				// has focus or the click is a double or later click; otherwise the click is
				// swallowed.
				if (IsEnabled &&
					(IsFocused || (e.ClickCount > 1))
					)
				{
					base.OnMouseDown(e);
				}
			}
			else
			{
				base.OnMouseDown(e);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Return never reaches TextBox, even when UnFocusUIElement is not set.
			if (e.Key == Key.Return)
			{
				if (UnFocusUIElement != null)
				{
					FocusHelper.Focus(UnFocusUIElement);
				}
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			// The placeholder is written into Text itself, so anything that reads or binds to Text
			// sees it.
			if (this.Text == string.Empty)
			{
				Text = _sEmpty;
			}
			base.OnLostFocus(e);
		}
	}

}
