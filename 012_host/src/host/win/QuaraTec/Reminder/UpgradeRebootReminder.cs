/*
 * Shows or hides a reminder to restart after an upgrade, checking once at construction and then
 * every 15 minutes. CheckReminder compares the running version with the current one and defers
 * while an install runs, Do Not Disturb is on or the user is away, then calls the show or hide
 * delegate. mWasRebootRequired and the stored last reminder time together limit repeated show
 * calls to one per configured interval.
 */
using ValneMex;
using System;
using System.Threading;

namespace QuaraTec
{
    public class UpgradeRebootReminder
    {
        public delegate void OnReminderShow();
        public delegate void OnReminderHide();

        /// <summary>
        /// Interval in seconds; zero or less disables the reminder. A setting of 240 minutes gives
        /// 14400 s between shows.
        /// </summary>
        private long mReminderIntervalSecs;

        private OnReminderShow mShowReminder;
        private OnReminderHide mHideReminder;

        private bool mWasRebootRequired;

        private Timer mTimer;

        private IUserPresenceTracker mUserPresenceTracker;

        public UpgradeRebootReminder(OnReminderShow showReminder, OnReminderHide hideReminder, IUserPresenceTracker userPresenceTracker)
        {
            mShowReminder = showReminder;
            mHideReminder = hideReminder;
            mUserPresenceTracker = userPresenceTracker;

            mReminderIntervalSecs = CppLibs.GetPropertyInteger("UserInteraction.RebootReminderInterval") * 60;
            if (mReminderIntervalSecs <= 0) { return; }

            if (CppLibs.IsRetailDemoMode()) { return; }
            
            CheckReminder();

            long periodMs = 15 * 60 * 1000; // Repeat every 15 minutes
            mTimer = new Timer(CheckReminderCallback, null, checked(periodMs), checked(periodMs));
        }
        
        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        private void CheckReminder()
        {
            // Throttling applies only once a reboot was already required: the first detection
            // shows at once, and while no reboot is required every tick calls the hide delegate.
            if (mWasRebootRequired)
            {
                long lastTimeShown = CppLibs.GetPropertyInteger("UserInteraction.LastUpgradeRebootReminderTime");
                if (checked(Helpers.DateTimeToUnixTime(DateTime.UtcNow) - lastTimeShown) < mReminderIntervalSecs) { return; }
            }

            bool needToNotifyOfReboot = !Utils.IsThisVersionCurrent();
            if (needToNotifyOfReboot)
            {
                if (Utils.IsInstallInProgress()) { return; } // wait for it to finish

                if (!CppLibs.IsToastNotificationAllowed()) { return; } // Doesn't make sense if Windows DND is on

                if (!mUserPresenceTracker.IsUserPresent()) { return; } // wait until they are actually at the device
            }

            mWasRebootRequired = needToNotifyOfReboot;

            // The time is written on hide as well as on show, so the next show after a hide waits
            // out a full interval.
            UpdateLastTimeShown();

            if (needToNotifyOfReboot)
            {
                mShowReminder();
            }
            else
            {
                mHideReminder();
            }
        }

        private void UpdateLastTimeShown()
        {
            long timeNow = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            CppLibs.SetProperty("UserInteraction.LastUpgradeRebootReminderTime", checked((int)timeNow), CppLibs.PropertyType.LOCAL );
        }

        /// <summary>
        /// Lets outside code restart the throttle window without showing or hiding anything.
        /// </summary>
        public void UpdateState()
        {
            UpdateLastTimeShown();
        }
    }
}
