/*
 * Code-behind for the quick-action card view; it only loads its XAML, and its data comes from the
 * view model.
 */
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.License.QuickActions
{
    /// <summary>
    /// Interaction logic for LicenseQuickActionView.xaml
    /// </summary>
    public partial class LicenseQuickActionView : UserControl
    {
        public LicenseQuickActionView()
        {
            InitializeComponent();
        }
    }
}
