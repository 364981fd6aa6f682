/*
 * Code-behind for the run-scan quick action view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions
{
    /// <summary>
    /// Interaction logic for RunScanView.xaml
    /// </summary>
    public partial class RunScanView : UserControl
    {
        public RunScanView()
        {
            this.InitializeComponent();
        }
    }
}
