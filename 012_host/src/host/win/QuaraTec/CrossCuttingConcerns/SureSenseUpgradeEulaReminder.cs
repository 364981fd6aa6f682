/*
 * Drives a periodic SureSense upgrade EULA reminder. The constructor skips setup for managed
 * users, retail demo mode, a pre-approved EULA or a non-positive interval. Otherwise it checks at
 * once, then on every tick of a 15-minute thread-pool timer. Each check ends by calling the show
 * or hide delegate, and the last-reminder time is kept as a persistent property.
 */
using ValneMex;
using System;
using System.Threading;

namespace QuaraTec
{
    public class SureSenseUpgradeEulaReminder
    {
        public delegate void OnReminderShow();
        public delegate void OnReminderHide();

        /// <summary>
        /// Minimum seconds between reminders once the EULA is known to be required; it stays 0 if
        /// the constructor returns before reading the setting.
        /// </summary>
        long mReminderIntervalSecs;
        /// <summary>
        /// Result of the previous check; while false, each check queries the EULA state without
        /// waiting for the interval.
        /// </summary>
        bool mWasEulaRequired = false;

        System.Threading.Timer mTimer;
        OnReminderShow mShowReminder;
        OnReminderHide mHideReminder;

        public SureSenseUpgradeEulaReminder(OnReminderShow showReminder,
                                            OnReminderHide hideReminder)
        {
            mShowReminder = showReminder;
            mHideReminder = hideReminder;

            if (CppLibs.IsManagedUser())
            {
                return;
            }

            if (CppLibs.IsRetailDemoMode())
            {
                return;
            }

            // If EULA has been pre-approved, never show EULA reminder
            if (CppLibs.GetBRMPropertyString("SureSenseV2EulaPreapproved") == "1")
                return;

            int reminderIntervalMins = CppLibs.GetPropertyInteger("UserInteraction.UpgradeEulaReminderInterval");
            // For example, a setting of 60 minutes gives 3600 seconds.
            mReminderIntervalSecs = reminderIntervalMins * 60;

            if (mReminderIntervalSecs <= 0)
            {
                return;// Cannot set timer to interval 0
            }

            // Checks immediately so a pending decision is shown at startup instead of at the first
            // timer tick.
            CheckReminder();

            uint intervalMillis = 1000 * 60 * 15; // 15 minutes
            // Ticks are independent of the interval, so a reminder appears on the first tick after
            // the interval passes: with 20 minutes, the 15-minute tick is skipped and the
            // 30-minute tick shows it.
            mTimer = new System.Threading.Timer(CheckReminderCallback, null, intervalMillis, intervalMillis);
        }

        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        private void CheckReminder()
        {
            if (mWasEulaRequired)
            {
                // Check if we should show a reminder
                long lastReminderTime = CppLibs.GetPropertyInteger("UserInteraction.LastUpgradeEulaReminderTime");
                long now = Helpers.DateTimeToUnixTime(System.DateTime.UtcNow);
                long diffSinceLastViewed = now - lastReminderTime;
                if (diffSinceLastViewed < mReminderIntervalSecs)
                {
                    return;
                }
            }

            bool isEulaRequired = Utils.SureSenseEulaDecisionRequired();

            mWasEulaRequired = isEulaRequired;

            // Refreshed on every completed check, whether it shows or hides, so the next reminder
            // waits a full interval.
            UpdateLastTimeShown();

            if (isEulaRequired)
            {
                mShowReminder();             
            }
            else
            {
                mHideReminder();
            }
        }

        void UpdateLastTimeShown()
        {
            long now = Helpers.DateTimeToUnixTime(System.DateTime.UtcNow);
            CppLibs.SetProperty("UserInteraction.LastUpgradeEulaReminderTime", (int)now, CppLibs.PropertyType.Persistant);
        }

        /// <summary>
        /// Restarts the reminder interval from now without checking or showing anything.
        /// </summary>
        public void UpdateState()
        {
            UpdateLastTimeShown();
        }
    }
}
