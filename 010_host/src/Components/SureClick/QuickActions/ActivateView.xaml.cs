using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.QuickActions
{
    /// <summary>
    ///     Quick action GUI to allow a user to wake the device from managed passive mode
    ///     ☗_☗ Important Security 
    ///     ⚠️ When modifying code, ensure adherence to secure software development 
    ///     practices and thorough peer review.
    /// </summary>
    public partial class ActivateView : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading the XAML; the Activate action is WakeFromPassive on
        /// ActivateViewModel.
        /// </summary>
        public ActivateView()
        {
            InitializeComponent();
        }
    }
}
