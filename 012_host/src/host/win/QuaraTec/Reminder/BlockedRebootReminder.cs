using ValneMex;
using System;
using System.Threading;

namespace QuaraTec
{
    // Reminds the user to restart while the device service is blocked for a pending reboot: Tray starts it when the
    // state becomes blocked for that reason and stops it when the block is gone.
    public class BlockedRebootReminder
    {
        public delegate void OnReminderShow();
        public delegate void OnReminderHide(bool? dontRemindAgain);

        private long mReminderIntervalSecs;

        private OnReminderShow mShowReminder;
        private OnReminderHide mHideReminder;

        private bool mWasShown;

        private Timer mTimer;

        private IUserPresenceTracker mUserPresenceTracker;

        public BlockedRebootReminder(OnReminderShow showReminder, OnReminderHide hideReminder, IUserPresenceTracker userPresenceTracker)
        {
            mShowReminder = showReminder;
            mHideReminder = hideReminder;
            mUserPresenceTracker = userPresenceTracker;

            mReminderIntervalSecs = CppLibs.GetPropertyInteger("UserInteraction.BlockedRebootReminderInterval") * 60;
        }

        public void Start()
        {
            if (mReminderIntervalSecs <= 0) { return; }

            if (CppLibs.IsRetailDemoMode()) { return; }

            mWasShown = false;

            CheckReminder();

            long periodMs = 15 * 60 * 1000; // Repeat every 15 minutes
            mTimer = new Timer(CheckReminderCallback, null, checked(periodMs), checked(periodMs));
        }

        public void Stop()
        {
            if (mTimer == null) { return; }

            mTimer.Dispose();
            mTimer = null;
            mHideReminder(null);
        }

        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        private void CheckReminder()
        {
            if (CppLibs.GetPropertyBoolean("UserInteraction.BlockedRebootDontRemindAgain")) { return; }

            if (mWasShown)
            {
                long lastTimeShown = CppLibs.GetPropertyInteger("UserInteraction.LastBlockedRebootReminderTime");
                if (checked(Helpers.DateTimeToUnixTime(DateTime.UtcNow) - lastTimeShown) < mReminderIntervalSecs) { return; }
            }

            if (!CppLibs.IsToastNotificationAllowed()) { return; } // Doesn't make sense if Windows DND is on

            if (!mUserPresenceTracker.IsUserPresent()) { return; } // wait until they are actually at the device

            mWasShown = true;

            UpdateLastTimeShown();

            mShowReminder();
        }

        private void UpdateLastTimeShown()
        {
            long timeNow = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            CppLibs.SetProperty("UserInteraction.LastBlockedRebootReminderTime", checked((int)timeNow), CppLibs.PropertyType.LOCAL);
        }

        public void UpdateState(bool? dontRemindAgain)
        {
            UpdateLastTimeShown();
            if (dontRemindAgain == true)
            {
                CppLibs.SetProperty("UserInteraction.BlockedRebootDontRemindAgain", true, CppLibs.PropertyType.LOCAL);
            }
        }
    }
}
