/*
 * Content of the welcome toast: a register button, shown only when a tenant affiliation URI
 * exists, and a close button; both buttons close the toast.
 */
using System.Windows;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.KodiakWelcome
{
    /// <summary>
    /// Interaction logic for KodiakWelcomeToastView.xaml
    /// </summary>
    public partial class KodiakWelcomeToastView : CustomToastControl
    {
        private readonly IRegistrationService mRegistrationService;

        public KodiakWelcomeToastView(IRegistrationService registrationService)
        {
            InitializeComponent();
            mRegistrationService = registrationService;

            // A null URI hides the register text and its button together.
            bool showRegisterText = Utils.GetTenantAffiliationUri() != null;
            RegisterTextBorder.Visibility = Helpers.BoolToVisiblity(showRegisterText);
            RegisterButton.Visibility = Helpers.BoolToVisiblity(showRegisterText);

            // The light blue background is set only for the normal light theme, so dark and high
            // contrast themes keep their own colours.
            if (!ThemeHelper.UseHighContrastTheme() && !ThemeHelper.UseDarkTheme())
            {
                RegisterTextBorder.Background = System.Windows.Media.Brushes.LightSkyBlue;
            }
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Register button clicked");
            // Register is called before Close, so the toast stays open until that call returns.
            mRegistrationService.Register();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Close button clicked");
            Close();
        }
    }
}
