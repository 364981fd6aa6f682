/*
 * Shows the welcome dialog once, 75 minutes after construction, unless the user is managed or the
 * dialog is not needed; the one-shot timer callback checks the need again before calling the
 * delegate.
 */
using ValneMex;
using System.Threading;

namespace QuaraTec
{
    public class WelcomeReminder
    {
        public delegate void OnReminderShow();
        private OnReminderShow mShowReminder;
        private Timer mTimer;

        public WelcomeReminder(OnReminderShow showReminder)
        {
            mShowReminder = showReminder;

            if (CppLibs.IsManagedUser()) { return; }

            if (!CppLibs.ShouldShowWelcomeDialog()) { return; }

            long intervalMs = 75  /* minutes */ * 60 * 1000;
            mTimer = new Timer(ReminderCallback, null, intervalMs, Timeout.Infinite);
        }

        public void ReminderCallback(object o)
        {
            if (!CppLibs.ShouldShowWelcomeDialog()) { return; }

            mShowReminder();
        }
    }
}
