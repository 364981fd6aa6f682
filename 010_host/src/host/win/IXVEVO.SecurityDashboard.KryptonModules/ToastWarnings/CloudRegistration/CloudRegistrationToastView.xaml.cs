/*
 * Toast content for the cloud registration reminder. It offers a register action, a close action
 * and an optional don't-remind checkbox. The checkbox is visible only when the caller allows it.
 * Its state is written straight to the UserInteraction.CloudRegistrationDontRemindAgain property,
 * which CloudRegistrationCheck reads to stop reminding. The register border gets a light blue
 * background only when neither the high-contrast nor the dark theme is active.
 */
using System.Windows;
using System.Windows.Media;
using ValneMex;
using ValneMex.Native;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using Mouse = System.Windows.Input.Mouse;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.CloudRegistration;

public partial class CloudRegistrationToastView : CustomToastControl
{
    private readonly IRegistrationService mRegistrationService;

    public CloudRegistrationToastView(IRegistrationService registrationService, bool allowDontRemindAgain)
    {
        // InitializeComponent must run first so the named elements used below exist.
        InitializeComponent();

        mRegistrationService     = registrationService;
        DontRemindAgain.Visibility    = Helpers.BoolToVisiblity(allowDontRemindAgain);
        if (!ThemeHelper.UseHighContrastTheme() && !ThemeHelper.UseDarkTheme())
            RegisterTextBorder.Background = Brushes.LightSkyBlue;
    }

    private void Register_Click(object sender, RoutedEventArgs e)
    {
        Log.Event("Register button clicked");

        // Registration is started before the toast closes.
        mRegistrationService.Register();
        Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Log.Event("Close button clicked");
        Close();
    }

    private void DontRemind_Click(object sender, RoutedEventArgs e)
    {
        Log.Event("Don't remind me clicked");
        // IsChecked is nullable for three-state check boxes. An indeterminate state writes
        // nothing, and unchecking writes false, which lets reminders resume.
        if (DontRemindAgain.IsChecked.HasValue)
        {
            CppLibs.SetProperty("UserInteraction.CloudRegistrationDontRemindAgain", DontRemindAgain.IsChecked.Value);
        }
    }
}
