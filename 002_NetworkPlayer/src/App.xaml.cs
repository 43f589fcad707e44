using System.Windows;
using System.Net.NetworkInformation;

namespace NetworkPlayer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
