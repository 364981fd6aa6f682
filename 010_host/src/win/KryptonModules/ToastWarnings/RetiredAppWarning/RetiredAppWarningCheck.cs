/*
 * Generic form of the shown-flag warning, configured by ToastWarningService for each retired app.
 * Check reads the enable property, runs the injected detection delegate and combines the result
 * with vSentry.Enabled. It compares that with the shown property: a toast appears when the warning
 * becomes due, and the flag is cleared when it is no longer due, so a recurrence warns again.
 * Every property name, id and text comes from the constructor.
 */
using ValneMex;
using Microsoft.Toolkit.Uwp.Notifications;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.RetiredAppWarning
{
    public class RetiredAppWarningCheck
    {
        private readonly Components.SureClick.ISureClickService mSureClickService;

        private string mAppName;
        /// <summary>
        /// Called on every Check while the warning is enabled; its exceptions are caught and logged
        /// there.
        /// </summary>
        private Func<bool> mIsAppRetired;
        private string mWindowsNotificationId;
        private string mToastDescription;
        /// <summary>
        /// Optional second line; null or empty leaves it out of the toast.
        /// </summary>
        private string mToastDescription2;
        private string mShowNotificationConfigId;
        private string mNotificationShownConfigId;

        private bool mFinished;

        public RetiredAppWarningCheck(Components.SureClick.ISureClickService sureClickService, string appName, Func<bool> isAppRetired, string windowsNotificationId, string toastDescription, string toastDescription2, string showNotificationConfigId, string notificationShownConfigId)
        {
            mSureClickService = sureClickService;

            mAppName = appName;
            mIsAppRetired = isAppRetired;
            mWindowsNotificationId = windowsNotificationId;
            mToastDescription = toastDescription;
            mToastDescription2 = toastDescription2;
            mShowNotificationConfigId = showNotificationConfigId;
            mNotificationShownConfigId = notificationShownConfigId;

            // Retail demo mode turns the check off for the object's lifetime.
            mFinished = CppLibs.IsRetailDemoMode();
        }

        public void Check()
        {
            if (mFinished)
                return;

            try
            {
                // When the enable property is off, the shown flag is left untouched.
                if (!CppLibs.GetPropertyBoolean(mShowNotificationConfigId))
                    return;

                bool isRetired = mIsAppRetired();
                Log.Verbose("Retired " + mAppName + " version detected: " + isRetired);

                bool shouldBeShown = isRetired && CppLibs.GetPropertyBoolean("vSentry.Enabled");
                bool isShown = CppLibs.GetPropertyBoolean(mNotificationShownConfigId);

                // For example, retired and enabled with the flag false gives a toast and sets the
                // flag; nothing changes on following ticks; if detection turns false the flag
                // resets, and if it turns true again the toast shows again.
                if (shouldBeShown && !isShown)
                {
                    ShowRetiredAppWarning();
                    // Set even when ShowRetiredAppWarning returned early or failed, so no retry
                    // happens while the flag stays true.
                    CppLibs.SetProperty(mNotificationShownConfigId, true, CppLibs.PropertyType.VOLATILE);
                }
                else if (!shouldBeShown && isShown)
                {
                    CppLibs.SetProperty(mNotificationShownConfigId, false, CppLibs.PropertyType.VOLATILE);
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception updating " + mAppName + " retired version warning state: " + e.Message);
            } 
        }
       
        private void ShowRetiredAppWarning()
        {
            if (!CppLibs.AllowReminderPopups())
                return;

            Log.Event("Showing " + mAppName + " retired version warning toast");

            try
            {
                // Each app's check uses its own notification id, both here and in ShowToast below.
                ToastContentBuilder builder = WindowsNotification.MakePermanentToast(mWindowsNotificationId, mToastDescription);
                if (!string.IsNullOrEmpty(mToastDescription2))
                    builder.AddText(mToastDescription2);

                WindowsNotification.ShowToast(builder, mWindowsNotificationId);
            }
            catch (Exception e)
            {
                // Failures are only logged; Check still sets the shown flag afterwards.
                Log.Error("Failed to show windows notification: " + e.Message);
            }
        }
    }
}
