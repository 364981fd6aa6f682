using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement.Views
{
    /// <summary>
    /// Settings of Security Management: controller, policy and licence.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
