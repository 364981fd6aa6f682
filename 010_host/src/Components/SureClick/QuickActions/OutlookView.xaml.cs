using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.QuickActions
{
    /// <summary>
    ///     Quick action GUI explaining that the user should switch to Outlook Application instead of Classic Outlook
    ///     ☗_☗ Important Security 
    ///     ⚠️ When modifying code, ensure adherence to secure software development 
    ///     practices and thorough peer review.
    /// </summary>
    public partial class OutlookView : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading the XAML; the Learn More action is on OutlookViewModel.
        /// </summary>
        public OutlookView()
        {
            InitializeComponent();
        }
    }
}
