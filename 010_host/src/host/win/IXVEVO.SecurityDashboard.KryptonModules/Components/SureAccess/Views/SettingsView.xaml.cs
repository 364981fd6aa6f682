/*
 * Code-behind for the Sure Access settings view; it only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
