/*
 * Licence window shown at start-up in German or English, chosen from the UI culture and switched
 * with radio buttons. Accept makes the hidden main window visible. Decline, or closing this window
 * any other way before accepting, shuts the application down. On load it reads the command line:
 * an argument ending in autoplay followed by an existing file hands that file to the main window
 * and skips the licence. The argument -BC sets the broadcast flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;
using System.Reflection;
using System.IO;

namespace NetworkPlayer.gui
{
    /// <summary>
    /// Interaction logic for StartUpWindow.xaml
    /// </summary>
    public partial class StartUpWindow : Window
    {
        /// <summary>
        /// Names without a folder, so starting the process looks for them relative to the current
        /// directory. Any failure falls back to the message in OpenPDFClick.
        /// </summary>
        private static String LICENSE_PDF_GER = "lizenzvertrag_np.pdf";
        private static string LICENSE_PDF_ENG = "licenceconditions_np.pdf";

        public StartUpWindow()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();

            Version vAssemby = assembly.GetName().Version;
            tbVersion.Text = vAssemby.ToString();
        }

        private void AcceptClick(object sender, RoutedEventArgs e)
        {
            // Making the main window visible shows it for the first time, which raises its Loaded
            // handler.
            Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;

            this.Close();
        }

        private void DeclineClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
            this.Close();

            Application.Current.Shutdown();
        }

        private void WindowClosedHandler(object sender, EventArgs e)
        {
            // Closed by its title-bar X, neither accepted nor declined: the hidden main window
            // would keep the program running with no window, so it ends as Decline does. After
            // Decline the main window is already closed (MainWindow is null): it ends too.
            if (Application.Current.MainWindow?.Visibility != System.Windows.Visibility.Visible)
                Application.Current.Shutdown();
        }

        private void WindowLoadedHandler(object sender, RoutedEventArgs e)
        {
            // For example, "de" shows German, and any other code, such as "fr", shows English.
            SetLanguage(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

            String[] args = System.Environment.GetCommandLineArgs();
            String playlist = null;
            if (args.Length > 1)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    // The match is case-sensitive and only checks the ending, so -autoplay,
                    // /autoplay and autoplay all match. The argument after it is taken as the
                    // path, and a relative path is joined to the current directory. A missing file
                    // is ignored and the licence stays on screen.
                    if (args[i].EndsWith("autoplay"))
                    {
                        //parse next argument
                        if (i + 1 < args.Length)
                        {
                            playlist = args[i + 1];

                            if (!System.IO.Path.IsPathRooted(playlist))
                            {
                                playlist = "" + Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + playlist;
                            }

                            if (File.Exists(playlist))
                            {
                                ((MainWindow)Application.Current.MainWindow).AutoPlaylist = playlist;
                            }
                            else
                            {
                                playlist = null;
                            }
                        }
                    }

                    else if (args[i].Equals("-BC"))
                    {
                        // Only the exact, case-sensitive text -BC sets the flag.
                        NetworkPlayerConstants.BROADCAST = true;
                    }
                }
            }

            // A valid autoplay file skips the licence. The main window is shown first, so
            // WindowClosedHandler finds it visible and does not shut down.
            if (playlist != null)
            {
                Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
                this.Close();
            }
        }

        /// <summary>
        /// Setting IsChecked raises CheckedLanguageChanged, which calls this method again. Because
        /// the button is set only when it is unchecked, the second call changes nothing and the
        /// cycle ends.
        /// </summary>
        private void SetLanguage(String lang)
        {
            switch (lang)
            {
                case "de":
                    this.tbLicenseEnglish.Visibility = System.Windows.Visibility.Hidden;
                    this.tbLicenseGerman.Visibility = System.Windows.Visibility.Visible;

                    this.btnAccept.Content = "Ich stimme zu";
                    this.btnDecline.Content = "Ich lehne ab";

                    this.btnPDF.Content = "Lizenz als PDF öffnen";

                    if (rbGerman.IsChecked == false || rbGerman.IsChecked == null)
                        rbGerman.IsChecked = true;
                    
                    break;
                //default english
                default:
                    this.tbLicenseEnglish.Visibility = System.Windows.Visibility.Visible;
                    this.tbLicenseGerman.Visibility = System.Windows.Visibility.Hidden;

                    this.btnAccept.Content = "I accept";
                    this.btnDecline.Content = "I decline";

                    this.btnPDF.Content = "open licence as PDF";

                    if (rbEnglish.IsChecked == false || rbEnglish.IsChecked == null)
                        rbEnglish.IsChecked = true;
                    
                    break;
            }
        }

        /// <summary>
        /// Anything but German checked, including neither button, gives English.
        /// </summary>
        private void CheckedLanguageChanged(object sender, RoutedEventArgs e)
        {
            if (this.rbGerman.IsChecked == true)
            {
                SetLanguage("de");
            }
            else
            {
                SetLanguage("en");
            }
        }

        private void OpenPDFClick(object sender, RoutedEventArgs e)
        {
            // The PDF follows the radio button and not the UI culture.
            String path = LICENSE_PDF_ENG;
            if (rbGerman.IsChecked == true)
            {
                path = LICENSE_PDF_GER;
            }

            try
            {
                System.Diagnostics.Process prc = new System.Diagnostics.Process();
                prc.StartInfo.FileName = path;
                prc.Start();
            }
            catch
            {
                // Any exception from starting the process ends here, including a missing file or
                // no program to open PDFs.
                MessageBox.Show(this, "Sorry, could not open the PDF. You can find it in the installation directory of NetworkPlayer.", "Failed to open", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }
    }
}
