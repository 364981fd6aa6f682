/*
 * Code-behind that only loads the XAML-defined settings control for the browser module.
 */
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
