namespace ZensaTra.GuiComponents.Helper
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

	public static class FocusHelper
	{
		public static void Focus(UIElement element)
		{
			// The dispatcher retry runs only once and its result is not checked.
			if (!element.Focus()) {
                // Wenn das fehlschlägt, wird Focus über den Dispatcher erneut aufgerufen.
				element.Dispatcher.BeginInvoke (DispatcherPriority.Input, (ThreadStart)(() => element.Focus()));
			}
		}
	}
}
