/*
 * Toast content listing incompatible products. It has a close button and a button that opens the
 * console on the Wi-Fi isolation page. A second explanatory text is shown only when the
 * UserInteraction.AllowOverrideIncompatibleProducts property is true. The console button is shown
 * only when the desktop console is allowed.
 */
using System.Windows;
using System.Windows.Controls;
using ValneMex;
using ValneMex.Native;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using Mouse = System.Windows.Input.Mouse;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.DisabledWarning;

public partial class DisabledWarningToastView : CustomToastControl
{
    private readonly INavigationService mNavigationService;

    public DisabledWarningToastView(string incompatibleProducts, INavigationService navigationService)
    {
        mNavigationService = navigationService;

        InitializeComponent();

        // The product list comes from DisabledWarningCheck as preformatted text.
        IncompatibleProducts.Text = incompatibleProducts;
        bool allowOverride = CppLibs.GetPropertyBoolean("UserInteraction.AllowOverrideIncompatibleProducts");
        IncompatibleProductText2.Visibility =  Helpers.BoolToVisiblity(allowOverride);
        // Hiding the button when the desktop console is not allowed keeps OpenConsole_Click from
        // being reachable in that case.
        OpenConsoleButton.Visibility        =  Helpers.BoolToVisiblity(CppLibs.AllowDesktopConsole());
    }

    private void OpenConsole_Click(object sender, RoutedEventArgs e)
    {
        Log.Event("Open console clicked");
        // Navigates without calling Close, so the toast stays open after the console opens.
        mNavigationService.ShowConsoleWindowPage(ConsoleWindowPage.WifiIsolationPage);
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Log.Event("Close button clicked");
        Close();
    }
}
