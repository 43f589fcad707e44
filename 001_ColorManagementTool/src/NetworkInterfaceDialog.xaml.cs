/*
 * Lists the machine's network interfaces with the first one preselected. OK hides this window,
 * builds a ColorManagementToolModel over the chosen interface and shows the profile editor modally
 * with the sRGB profile. When the editor returns or throws, the model is closed, the logger
 * disposed and the application shut down. Cancel only shuts down.
 */
using System.Windows;
using ColorManagementTool.gui;
using ColorManagementTool.model;
using MahApps.Metro.Controls;
using VellaRia.Logging;
using ZensaTra.DPB;
using ZensaTra.Network;

namespace ColorManagementTool
{
    /// <summary>
    /// The start: choose the interface, then edit a new profile; the program ends with the editor.
    /// </summary>
    public partial class NetworkInterfaceDialog : MetroWindow
    {
        public NetworkInterfaceDialog()
        {
            InitializeComponent();
            lbInterfaces.ItemsSource = NetIF.GetInterfaces();
            // If the list is empty, SelectedItem stays null and the OK handler returns at once.
            lbInterfaces.SelectedIndex = 0;
        }

        private void OKClickHandler(object sender, RoutedEventArgs e)
        {
            NetIF networkInterface = lbInterfaces.SelectedItem as NetIF;
            if (networkInterface == null) return;

            // The window is hidden, not closed, while the editor runs; the finally block ends the
            // program.
            Hide();
            // The model is created here on the UI thread, so it captures this thread's context and
            // raises FinishedWork back on it.
            var model = new ColorManagementToolModel(networkInterface);
            try
            {
                new EditColorProfileDialog(model, DPBColorManagementParameters.PROFILE_SRGB.GetCopy()).ShowDialog();
            }
            finally
            {
                // The model is closed before the logger is disposed, because the model's CalroFen
                // logs through that logger.
                model.Close();
                BindableFileLogger.Instance.Dispose();
                Application.Current.Shutdown();
            }
        }

        private void CancelClickHandler(object sender, RoutedEventArgs e)
        {
            // No model exists yet, so there is nothing to close before shutting down.
            Application.Current.Shutdown();
        }
    }
}
