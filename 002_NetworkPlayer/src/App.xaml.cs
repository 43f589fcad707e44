using System.Windows;
using System.Net.NetworkInformation;

namespace NetworkPlayer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The main window exists, hidden, before the start-up window opens: accepting the licence
        /// shows it, declining closes it, and -autoplay hands it the playlist.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            MainWindow = new MainWindow();
            base.OnStartup(e);
        }
    }
}
