/*
 * Keeps a Windows toast warning in step with whether IsOutlookUnsupported reports true. Check
 * compares the desired state, unsupported and vSentry.Enabled, with the stored
 * UnsupportedOutlookMessageShown flag. It shows the toast and sets the flag when the warning
 * becomes due. It clears the flag when the condition goes away, so the warning can appear again if
 * the condition returns.
 */
using System;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using Microsoft.Toolkit.Uwp.Notifications;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.OutlookWarning
{
    public class OutlookWarningCheck
    {
        private readonly ISureClickService mSureClickService;
        private bool mFinished;

        public OutlookWarningCheck(ISureClickService sureClickService)
        {
            mSureClickService = sureClickService;
            mFinished = CppLibs.IsRetailDemoMode();
        }

        public void Check()
        {
            if (mFinished)
                return;

            try
            {
                // With the feature property off, the check does nothing and leaves the shown flag
                // as it was.
                if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowUnsupportedOutlookNotifications"))
                    return;

                bool outlookUnsupported = mSureClickService.IsOutlookUnsupported();
                Log.Verbose("Unsupported Outlook detected: " + outlookUnsupported);

                bool shouldBeShown = outlookUnsupported && CppLibs.GetPropertyBoolean("vSentry.Enabled");
                bool isShown = CppLibs.GetPropertyBoolean("UserInteraction.UnsupportedOutlookMessageShown");

                // For example, unsupported and enabled with the flag false shows the toast once
                // and sets the flag; later ticks see both true and do nothing; once either
                // condition turns false, the flag is reset.
                if (shouldBeShown && !isShown)
                {
                    ShowOutlookWarning();
                    // Set after ShowOutlookWarning returns even if it skipped or failed to show
                    // the toast, so the warning is not retried until the condition clears and
                    // comes back.
                    CppLibs.SetProperty("UserInteraction.UnsupportedOutlookMessageShown", true, CppLibs.PropertyType.VOLATILE);
                }
                else if (!shouldBeShown && isShown)
                {
                    CppLibs.SetProperty("UserInteraction.UnsupportedOutlookMessageShown", false, CppLibs.PropertyType.VOLATILE);
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception updating Outlook warning state: " + e.Message);
            }
        }

        private void ShowOutlookWarning()
        {
            if (!CppLibs.AllowReminderPopups())
                return;

            Log.Event("Showing outlook warning toast");

            try
            {
                // Builds the toast under the id outlookWarning, which is also passed to ShowToast
                // below.
                ToastContentBuilder builder = WindowsNotification.MakePermanentToast("outlookWarning", Resources.Resources.Toast_SureClickOutlookNotSupportedDetail);

                // Enterprise products get an extra text line for administrators; other products
                // get a Learn More button instead.
                if (CppLibs.IsEnterpriseProduct())
                {
                    builder.AddText(Resources.Resources.Toast_SureClickOutlookNotSupportedAdminText);
                }
                else
                {
                    // This is public URL for end users
                    string outlookWarningHelpUrl = "https://help.product.example/console/11.0/index.html#appendix-e";

                    // The button carries two arguments, action=openURL and the help address, which
                    // are passed back with the toast activation when it is clicked.
                    ToastButton button = new ToastButton();
                    button.SetContent(Resources.Resources.LearnMore)
                        .AddArgument("action", "openURL")
                        .AddArgument("url", outlookWarningHelpUrl);
                    builder.AddButton(button);
                }

                WindowsNotification.ShowToast(builder, "outlookWarning");
            }
            catch (Exception e)
            {
                // A failure to build or show the toast is only logged; the caller still marks the
                // warning as shown.
                Log.Error("Failed to show windows notification: " + e.Message);
            }
        }
    }
}
