/*
 * Code-behind for the SureSense EULA quick-action control; the constructor only loads the layout
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions
{
    /// <summary>
    /// Interaction logic for AcceptEulaView.xaml
    /// </summary>
    public partial class AcceptEulaView : UserControl
    {
        public AcceptEulaView()
        {
            InitializeComponent();
        }
    }
}
