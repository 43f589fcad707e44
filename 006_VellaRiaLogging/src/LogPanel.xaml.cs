/*
 * A user control whose AutoScroll flag, on by default, moves a scroll viewer to its bottom
 * whenever its content height changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace VellaRia.Logging
{
    /// <summary>
    /// Interaktionslogik für LogPanel.xaml
    /// </summary>
    public partial class LogPanel : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so it can be bound or styled; it defaults to true.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.Register("AutoScroll", typeof(bool), typeof(LogPanel), new FrameworkPropertyMetadata(true));
        public bool AutoScroll { get => (bool)GetValue(AutoScrollProperty); set => SetValue(AutoScrollProperty, value); }
        public LogPanel()
        {
            InitializeComponent();
        }
        
        #region Autoscroll

        private void ScrollChangedHandler(object sender, ScrollChangedEventArgs e)
        {
            // Only content height changes count, so scrolling by hand (an offset change alone) is
            // not pulled back to the bottom.
            if (e.ExtentHeightChange != 0)
                if (AutoScroll)
                {
                    // If the sender is not a ScrollViewer, the cast yields null and nothing
                    // scrolls.
                    var scrollViewer = sender as ScrollViewer;
                    scrollViewer?.ScrollToBottom();
                }
        }

        #endregion
    }
}
