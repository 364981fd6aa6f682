/*
 * Condition-variable helpers over Monitor. Synchronized holds the mutex while an action runs,
 * WaitForCondition sleeps until a predicate holds, and NotifyCondition changes state and wakes a
 * waiter. Both of the last two run under the same mutex, so the check and the change cannot
 * interleave.
 */
using System;
using System.Threading;

namespace Utils
{
    public class SynchronizationUtils
    {
        public static void Synchronized(object mutex, Action action)
        {
            Monitor.Enter(mutex);
            try
            {
                action();
            }
            finally
            {
                Monitor.Exit(mutex);
            }
        }

        public static void WaitForCondition(object mutex, Func<Boolean> isConditionSatisfied)
        {
            Synchronized(mutex, () =>
            {
                // Monitor.Wait releases the mutex while sleeping and retakes it before returning;
                // the loop rechecks because a wakeup does not guarantee that the predicate now
                // holds.
                while (!isConditionSatisfied())
                {
                    Monitor.Wait(mutex);
                }
            });
        }

        public static void NotifyCondition(object mutex, Action setCondition)
        {
            Synchronized(mutex, () =>
            {
                setCondition();
                // Pulse wakes at most one waiting thread; any other waiters on the same mutex stay
                // asleep until another notification.
                Monitor.Pulse(mutex);
            });
        }
    }
}
