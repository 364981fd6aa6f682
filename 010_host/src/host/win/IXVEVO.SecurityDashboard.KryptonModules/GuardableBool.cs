/*
 * Overrides a boolean for a scope. Guard records the current value and then sets the new one, and
 * disposing the returned object puts the recorded value back. Nested guards unwind correctly only
 * when they are disposed in reverse order.
 */
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules
{
    internal class GuardableBool
    {
        public bool Value { get; private set; }

        public GuardableBool(bool value)
        {
            Value = value;
        }

        public IDisposable Guard(bool newValue)
        {
            // The holder is built before the assignment so that it captures the value in force
            // beforehand.
            var holder = new GuardHolder(this);
            Value = newValue;
            return holder;
        }

        private sealed class GuardHolder : IDisposable
        {
            private readonly GuardableBool mGuardable;
            private readonly bool mOriginalValue;

            public GuardHolder(GuardableBool guardable)
            {
                mGuardable = guardable;
                mOriginalValue = guardable.Value;
            }

            public void Dispose()
            {
                mGuardable.Value = mOriginalValue;
            }
        }
    }
}
