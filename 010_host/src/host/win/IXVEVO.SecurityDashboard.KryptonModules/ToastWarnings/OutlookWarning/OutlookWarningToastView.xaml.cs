/*
 * Toast control for an Outlook warning. It shows administrator text on enterprise products and a
 * learn-more link on other products, and passes link clicks to the SureClick service.
 */
using System.Windows;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.OutlookWarning
{
    public partial class OutlookWarningToastView : CustomToastControl
    {
        readonly ISureClickService mSureClickService;

        public OutlookWarningToastView(ISureClickService sureClickService)
        {
            mSureClickService = sureClickService;
            InitializeComponent();

            // Runs after InitializeComponent, which creates the named elements, and the two
            // elements receive opposite flags.
            bool isEnterprise = CppLibs.IsEnterpriseProduct();
            OutlookWarningAdminText.Visibility = Helpers.BoolToVisiblity(isEnterprise);
            LearnMoreLink.Visibility = Helpers.BoolToVisiblity(!isEnterprise);
        }

        void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("Learn More button clicked");
            mSureClickService.LearnMoreAboutUnsupportedOutlook();
        }

    }
}
