/*
 * Shows a one-time Kodiak welcome reminder, only on products for which
 * CppLibs.IsProKodiakProduct() is true and only until UserInteraction.HaveShownKodiakWelcome is
 * set. The constructor checks once right away. If the ReadyForKodiakWelcome property is not yet
 * set, a timer repeats the check every minute. Once the property is set, the callback runs and the
 * timer is stopped.
 */
using ValneMex;
using System.Threading;

namespace QuaraTec
{
    public class KodiakReminder
    {
        private Timer mTimer;
        public delegate void OnReminderShow();
        private OnReminderShow mShowReminder;

        public KodiakReminder(OnReminderShow showReminder)
        {
            mShowReminder = showReminder;

            if (!CppLibs.IsProKodiakProduct()) return;

            if (CppLibs.GetPropertyBoolean("UserInteraction.HaveShownKodiakWelcome")) return;

            if (CheckReminder()) return;

            // The first check and each repeat are 60000 ms apart. If the constructor's check
            // already succeeded, no timer exists, which is why CheckReminder accepts a null
            // mTimer.
            long interval = 60000;
            mTimer = new Timer(CheckReminderCallback, null, interval, interval);
        }

        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        private bool CheckReminder()
        {
            if (!CppLibs.GetPropertyBoolean("UserInteraction.ReadyForKodiakWelcome"))
                return false;

            mShowReminder();
            if (mTimer != null)
            {
                mTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            return true;
        }


        public void UpdateState()
        {
            CppLibs.SetProperty("UserInteraction.HaveShownKodiakWelcome", true);
        }
    }
}
