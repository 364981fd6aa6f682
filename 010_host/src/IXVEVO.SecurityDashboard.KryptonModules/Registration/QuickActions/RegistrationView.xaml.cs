using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration.QuickActions
{
    /// <summary>
    /// Interaction logic for RegistrationView.xaml
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RegistrationView()
        {
            // Builds the controls declared in RegistrationView.xaml.
            InitializeComponent();
        }
    }
}
