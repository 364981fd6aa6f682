/*
 * Keeps one one-shot System.Threading.Timer per WPF control in a dictionary guarded by a single
 * lock. SetSnooze starts or restarts a control's timer. When the timer fires on a pool thread,
 * InternalSnoozeFinished drops the entry and calls the constructor's callback. Clear and ClearAll
 * disarm and forget timers, and Exit makes later firings do nothing.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;

namespace ValneMex
{
    /// <summary>
    /// Manages a delay timer per control and reports each control whose delay has run out.
    /// </summary>
    public class Snoozer
    {
        const int kDefaultSnooze = 8000;

        public delegate void SnoozeFinished(Control c);

        private SnoozeFinished mOnSnoozeFinished;
        private Dictionary <Control, Timer > mSnoozeMap = new Dictionary<Control, Timer>();
        private volatile bool mRunning = true;
        private object mTimerLock = new object();

        public Snoozer(SnoozeFinished onSnoozeFinished)
        {
            mOnSnoozeFinished = onSnoozeFinished;
        }

        public void SetSnooze(Control c, bool longSnooze = false)
        {
            // A long snooze doubles the default, so 8000 ms becomes 16000 ms.
            int phaseDelay = longSnooze ? (kDefaultSnooze * 2) : kDefaultSnooze;
            lock (mTimerLock)
            {
                if (mSnoozeMap.ContainsKey(c))
                {
                    // A control that is already snoozing has its timer re-armed instead of getting
                    // a second one, and a period of -1 keeps it one-shot.
                    mSnoozeMap[c].Change(phaseDelay, -1);
                    return;
                }

                Timer t = new Timer((o) => { InternalSnoozeFinished(o); }, c, phaseDelay, -1);
                mSnoozeMap.Add(c, t);
            }
        }

        public void InternalSnoozeFinished(object o)
        {
            // After Exit, firings return early and leave their entry in the map.
            if (!mRunning)
                return;

            lock (mTimerLock)
            {
                Control c = (Control)o;
                mSnoozeMap.Remove(c);
                // The callback runs on the timer thread while the lock is held. Because C# locks
                // are reentrant, it can call SetSnooze or Clear on this same object.
                mOnSnoozeFinished(c);
            }
        }

        public bool Snoozing(Control c)
        {
            lock (mTimerLock)
            {
                return mSnoozeMap.ContainsKey(c);
            }
        }

        public void ClearAll()
        {
            lock (mTimerLock)
            {
                foreach (Timer timer in mSnoozeMap.Values)
                {
                    timer.Change(-1, -1);
                }
                mSnoozeMap.Clear();
            }
        }

        public void Clear(Control c)
        {
            lock (mTimerLock)
            {
                if (mSnoozeMap.ContainsKey(c))
                {
                    mSnoozeMap[c].Change(-1,-1);
                    mSnoozeMap.Remove(c);
                }
            }
        }

        public void Exit()
        {
            mRunning = false;
        }
    }
}
