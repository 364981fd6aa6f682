/*
 * Code-behind that only loads the XAML-defined layout for an alert view.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public partial class KryptonAlertView : UserControl
    {
        public KryptonAlertView()
        {
            InitializeComponent();
        }
    }
}
