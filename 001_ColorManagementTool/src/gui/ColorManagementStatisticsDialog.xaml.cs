using MahApps.Metro.Controls;

namespace ColorManagementTool.gui
{
    /// <summary>
    /// Shows a SetColorManagementStatistics (its DataContext).
    /// </summary>
    public partial class ColorManagementStatisticsDialog : MetroWindow
    {
        public ColorManagementStatisticsDialog()
        {
            InitializeComponent();
        }
    }
}
