/*
 * Warns that no network connection for Art-Net was found and lets the user ignore the warning,
 * cancel, or open a PDF manual chosen by UI language and OS version.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Diagnostics;


namespace NetworkPlayer.gui
{
	public partial class NetworkNotFoundDialog : Window
	{
		public NetworkNotFoundDialog()
		{
			this.InitializeComponent();
		}

		private void IgnoreClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog and makes ShowDialog return true.
			DialogResult = true;
		}

		private void LoadedHandler(object sender, RoutedEventArgs e)
		{
            // Texts are replaced only for German UI cultures; for any other culture the existing
            // texts stay.
            bool de = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("de");
			if (de) {
				Title = "fehlende ArtNet Verbindung";
				tbMessage.Text = "Keine (aktive) Netzwerkverbindung aus dem ArtNet IP-Bereich (2.x.x.x) gefunden!";
				tbExplain.Text = "Eine Anleitung als PDF-Datei zum manuellen Einstellen der IP-Adresse in eine passende findet sich im Installationsverzeichnis des Network Players. Sie können direkt auf den Knopf drücken, um es zu öffnen.";
				btnOpenManual.Content = "Anleitung öffnen";
				tbIgnore.Text = "Sie können diese Warnung ignorieren, falls sie wissen, was sie tun";
				btnIgnore.Content = "Ignorieren";
				btnCancel.Content = "Abbrechen";
			}
		}

		private static string GetOSName()
		{
			string osname = "";
			OperatingSystem osinfo = Environment.OSVersion;
			// Non-NT platforms get an empty name, which OpenManualClick answers with a message
			// instead of opening a file.
			if (osinfo.Platform != PlatformID.Win32NT) {
				// we dont support other platforms anyway ..
				return osname;
			}
			Version ver = osinfo.Version;
			// Major 3 and 4 give an empty name; major 5 gives unsupported for minor 0 and winxp
			// otherwise; major 6 gives win7 for any minor; any other major leaves the name empty.
			switch (ver.Major) {
				case 3:
					osname = "";
					break;
				case 4:
					osname = "";
					break;
				case 5:
					if (ver.Minor == 0) {
						osname = "unsupported";
					} else {
						osname = "winxp";
					}
					break;
				case 6:
					if (ver.Minor == 0) {
						osname = "win7";
					} else {
						osname = "win7";
                    }
					break;
			}
			return osname;
		}

		private void OpenManualClick(object sender, RoutedEventArgs e)
		{
			bool de = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("de");
			
			string osName = GetOSName();
			if (string.IsNullOrEmpty(osName)) {
				MessageBox.Show(de ?
					"Keine Anleitung für ihr Betriebssystem gefunden" : "Could not find manual for your operating system");
				return;
			}
			// For an English UI on version 5.1 this yields manual_ip_winxp_english.pdf; the name
			// carries no directory.
			string fileName = (de ? "bedienungsanleitung_ip_" : "manual_ip_") + osName + "_" + (de ? "deutsch.pdf" : "english.pdf");
			try {
				Process pr = new Process();
				pr.StartInfo = new ProcessStartInfo() { FileName = fileName };
				pr.Start();
			} catch {
				MessageBox.Show(
					this,
					"Sorry, could not open the PDF. You can find it in the installation directory of NetworkPlayer.",
					"Failed to open",
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
			}
		}
	}
}
