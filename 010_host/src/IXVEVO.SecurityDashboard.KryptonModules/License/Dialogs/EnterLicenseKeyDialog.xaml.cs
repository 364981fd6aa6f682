/*
 * Runs a dialog where the user types a license key and applies it through the agent. Every edit
 * resets the dialog and enables Apply only for a well-formed key. Apply, by button or Enter, locks
 * the input, shows progress and runs AgentInterface.ApplyLicense on a worker thread. A
 * continuation on the UI thread then maps the outcome to a message, an icon, an optional portal
 * link and button states, and reports the outcome name to a native library. The mCancelled flag,
 * set by Cancel before closing, keeps a late result from touching a closing window.
 */
using ValneMex;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IXVEVO.SecurityDashboard.KryptonModules.License.Dialogs
{
	public partial class EnterLicenseKeyDialog
    {
        #region Constructor

        /// <summary>
        /// Stores the service first so the background apply can refresh it, then builds the
        /// controls; ResetToInitalState must come after InitializeComponent because it reads and
        /// sets the named controls.
        /// </summary>
        public EnterLicenseKeyDialog(ILicenseService service)
        {
            mService = service;
            InitializeComponent();
            ResetToInitalState();

            // Note that the light theme license icon is dark colored, so we need a separate icon for dark mode
            var licenseIconUri = Sdk.Modules.ThemeHelper.UseHighContrastDarkTheme() ?
                "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/License_HC.png" :
                "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/License.png";
            LicenseIcon.Source = new BitmapImage(new Uri(licenseIconUri));

            // The license icon above switches only for high-contrast dark, but the success and
            // warning icons switch for either high-contrast dark or the ordinary dark theme.
            bool useDarkTheme = Sdk.Modules.ThemeHelper.UseHighContrastDarkTheme() || Sdk.Modules.ThemeHelper.UseDarkTheme();

            var successIconUri = useDarkTheme ? "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_success_HC.png" : "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_success.png";
            SuccessIcon.Source = new BitmapImage(new Uri(successIconUri));

            var warningIconUri = useDarkTheme ? "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning_HC.png" : "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning.png";
            WarningIcon.Source = new BitmapImage(new Uri(warningIconUri));

            // The resource text must split into exactly three pieces, prefix, hyperlink text and
            // suffix, which are read by index 0 to 2 below.
            var portalLinkText = Helpers.SplitStringContainingHyperlink(KryptonModules.Resources.Resources.EnterLicenseKeyDialog_PortalLink);
            PortalLinkPrefix.Text = portalLinkText[0];
            PortalLinkHyperlink.Text = portalLinkText[1];
            PortalLinkSuffix.Text = portalLinkText[2];
        }

        #endregion Constructor

        #region Dll Hooks

        /// <summary>
        /// Native call into BrDeviceServiceComm.dll that takes a UTF-16 string; ApplyLicense passes
        /// it the outcome enum name after each completed apply, and the returned int is not
        /// examined.
        /// </summary>
        [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReportApplyLicenseInteraction([MarshalAs(UnmanagedType.LPWStr)] string interaction);

        #endregion Dll Hooks

        #region Methods

        /// <summary>
        /// Checks the trimmed box text: it must be exactly 18 characters, each a digit or an
        /// uppercase A to F. For example, a 17-character key, an empty box or an 18-character key
        /// containing a lowercase 'a' all return false, while surrounding spaces are ignored.
        /// </summary>
        private bool IsValidLicenseKeyFormat()
        {
            var licenseKey = LicenseTextBox.Text.Trim();

            if (licenseKey.Length != 18)
                return false;

            foreach (var c in licenseKey) // license key is only digits and capital A - F
            {
                if (c >= '0' && c <= '9')
                    continue;

                if (c >= 'A' && c <= 'F')
                    continue;

                return false;
            }

            return true;
        }


        /// <summary>
        /// Puts the dialog back into its editable state. It runs on every text change, so editing
        /// after a result hides the result and portal link, restores the Cancel label and
        /// re-derives Apply from the key format.
        /// </summary>
        private void ResetToInitalState()
        {
            LicenseTextBox.IsEnabled = true;
            ApplyButton.IsEnabled = IsValidLicenseKeyFormat();
            CancelButton.Content = ValneMex.Properties.Resources.Response_Cancel;
            ProgressPanel.Visibility = Visibility.Hidden;
            ResultPanel.Visibility = Visibility.Hidden;
            PortalLink.Visibility = Visibility.Hidden;
            SetResultIcon(Result.None);
        }


        /// <summary>
        /// Shows at most one of the two icons: Success shows the success icon, Error the warning
        /// icon, and None or any other value hides both.
        /// </summary>
        private void SetResultIcon(Result result)
        {
            switch (result)
            {
                case Result.Success:
                    SuccessIcon.Visibility = Visibility.Visible;
                    WarningIcon.Visibility = Visibility.Hidden;
                    break;
                case Result.Error:
                    SuccessIcon.Visibility = Visibility.Hidden;
                    WarningIcon.Visibility = Visibility.Visible;
                    break;
                default:
                    SuccessIcon.Visibility = Visibility.Hidden;
                    WarningIcon.Visibility = Visibility.Hidden;
                    break;
            }
        }


        /// <summary>
        /// Turns an apply outcome into the text shown in the result panel; six different failure
        /// outcomes share one assignment-failed message, and an outcome not listed yields an empty
        /// string.
        /// </summary>
        private string GetResultText(AgentInterface.ApplyLicenseOutcome outcome)
        {
            switch (outcome)
            {
                case AgentInterface.ApplyLicenseOutcome.Success:
                    {
                        var result = KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_Success;
                        // Reads the license term after the apply. For a time-limited license the
                        // expiry is today plus remainingDays, so 30 remaining days gives a date 30
                        // days from today, shown in the culture's short date format.
                        Utils.GetLicenseDays(out var foreverLicense, out var remainingDays, out var gracePeriodDays);
                        if (!foreverLicense)
                        {
                            var expiryDate = DateTime.Today.AddDays(remainingDays);
                            result += Environment.NewLine;
                            result += string.Format(KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_SuccessExpiryDate, expiryDate.ToString("d"));
                        }
                        return result;
                    }

                case AgentInterface.ApplyLicenseOutcome.AwaitingActivate: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_AwaitingActivate;
                case AgentInterface.ApplyLicenseOutcome.Timeout: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_Timeout;
                case AgentInterface.ApplyLicenseOutcome.UnexpectedError: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_UnexpectedError;
                case AgentInterface.ApplyLicenseOutcome.HttpRequestFailed: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_HttpRequestFailed;
                case AgentInterface.ApplyLicenseOutcome.InvalidRequest:
                case AgentInterface.ApplyLicenseOutcome.LicenseAssignmentFailed:
                case AgentInterface.ApplyLicenseOutcome.DeviceNotFound:
                case AgentInterface.ApplyLicenseOutcome.RegistrationRequired:
                case AgentInterface.ApplyLicenseOutcome.NoLicense:
                case AgentInterface.ApplyLicenseOutcome.ServerError:
                    return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_LicenseAssignmentFailed;

                case AgentInterface.ApplyLicenseOutcome.NotEligible: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_NotEligible;
                case AgentInterface.ApplyLicenseOutcome.LicenseInUse: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_LicenseInUse;
                case AgentInterface.ApplyLicenseOutcome.LicenseNotFound: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_LicenseNotFound;
                case AgentInterface.ApplyLicenseOutcome.NotWps: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_NotWps;
                case AgentInterface.ApplyLicenseOutcome.NotSingleUser: return KryptonModules.Resources.Resources.EnterLicenseKeyDialog_Result_NotSingleUser;
                default: return "";
            }
        }


        /// <summary>
        /// The caller also requires a tenant affiliation URI, so a true result alone does not make
        /// the link visible.
        /// </summary>
        private bool ShowPortalLink(AgentInterface.ApplyLicenseOutcome outcome)
        {
            // dc meta-data does not affiliate under these scenarios, thus prompting user to do so manually in the portal
            return outcome == AgentInterface.ApplyLicenseOutcome.DeviceNotFound ||
                    outcome == AgentInterface.ApplyLicenseOutcome.RegistrationRequired ||
                    outcome == AgentInterface.ApplyLicenseOutcome.NotEligible ||
                    outcome == AgentInterface.ApplyLicenseOutcome.NoLicense ||
                    outcome == AgentInterface.ApplyLicenseOutcome.NotWps ||
                    outcome == AgentInterface.ApplyLicenseOutcome.NotSingleUser;
        }

        
        /// <summary>
        /// Must be called on the UI thread, because the continuation is scheduled on the
        /// synchronization context current at the call; that is what lets it touch controls after
        /// the worker finishes.
        /// </summary>
        private void ApplyLicense(string licenseKey)
        {
            ApplyButton.IsEnabled = false;
            LicenseTextBox.IsEnabled = false;
            ProgressPanel.Visibility = Visibility.Visible;
            ResultPanel.Visibility = Visibility.Hidden;
            PortalLink.Visibility = Visibility.Hidden;
            SetResultIcon(Result.None);

            // The lambda never throws: any exception from the apply or the refresh is logged and
            // turned into UnexpectedError, so previous.Result below yields a value. RefreshState
            // runs only when ApplyLicense returned without throwing.
            var task = System.Threading.Tasks.Task.Run(async () => 
            {
                try
                {
                    var result = await AgentInterface.ApplyLicense(licenseKey);
                    mService.RefreshState();
                    return result;
                }
                catch (Exception e)
                {
                    Log.Error("Unable to apply license key - " + e.Message);
                    return AgentInterface.ApplyLicenseOutcome.UnexpectedError;
                }
            });

            task.ContinueWith(previous =>
            {
                if (mCancelled)
                    return; // window is closing

                var result = previous.Result;

		Log.Debug("Applying license - result = " + result.ToString());
                ResultText.Text = GetResultText(result);

                // The portal link appears only for outcomes that ShowPortalLink lists, and only
                // when a tenant affiliation URI exists.
                bool showDCPortal = ShowPortalLink(result) && Utils.GetTenantAffiliationUri() != null;

                LicenseTextBox.IsEnabled = true;
                ProgressPanel.Visibility = Visibility.Hidden;
                ResultPanel.Visibility = Visibility.Visible;
                PortalLink.Visibility = Helpers.BoolToVisiblity(showDCPortal);

                // After Success, Apply stays disabled from the start of the apply; otherwise it is
                // re-enabled only for a well-formed key, and never while the portal link is
                // offered.
                if (result != AgentInterface.ApplyLicenseOutcome.Success)
                {
                    ApplyButton.IsEnabled = IsValidLicenseKeyFormat() && !showDCPortal;
                }

                // AwaitingActivate counts as a success for the icon and the Close label, yet
                // unlike Success it still went through the Apply re-enable above.
                if (result == AgentInterface.ApplyLicenseOutcome.Success || result == AgentInterface.ApplyLicenseOutcome.AwaitingActivate)
                {
                    SetResultIcon(Result.Success);
                    CancelButton.Content = ValneMex.Properties.Resources.Response_Close;
                }
                else
                {
                    SetResultIcon(Result.Error);
                }

                ReportApplyLicenseInteraction(result.ToString());
            }, 
            System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion Methods

        #region EventHandlers

        /// <summary>
        /// The argument is cast to KeyEventArgs to read the key; Enter runs the same path as
        /// clicking Apply and is marked handled so it goes no further.
        /// </summary>
        private void LicenseTextBox_KeyDown(object sender, RoutedEventArgs e)
        {
            if (((System.Windows.Input.KeyEventArgs)(e)).Key == System.Windows.Input.Key.Enter)
            {
                ApplyButton_Click(sender, null);
                e.Handled = true;
            }
        }


        private void LicenseTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            ResetToInitalState();
        }


        /// <summary>
        /// The handler is async void so it can await opening the tenant affiliation URI returned by
        /// Utils.
        /// </summary>
        private async void PortalLink_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Portal link clicked");
            await Utils.CheckAndOpenURI(Utils.GetTenantAffiliationUri());
        }


        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Apply button clicked");
            ApplyLicense(LicenseTextBox.Text.Trim());
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Cancel/close button clicked");
            mCancelled = true; // this needs to occur prior to close, so the ContinueWith code in ApplyLicense() will not run
            Close(false);
        }

        #endregion EventHandlers

        #region Fields

        enum Result { None, Success, Error }

        private readonly ILicenseService mService;
        /// <summary>
        /// Set only by the Cancel handler and never cleared, since once it is true the dialog is
        /// closing.
        /// </summary>
        private bool mCancelled = false;

        #endregion Fields
    }
}
