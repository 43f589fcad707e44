using System;
using System.Windows;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetworkPlayer.gui
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : System.Windows.Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            Assembly a = Assembly.GetExecutingAssembly();
            Version v = a.GetName().Version;
            tbVersion.Text = "V" + v.ToString();
        }
    }
}
