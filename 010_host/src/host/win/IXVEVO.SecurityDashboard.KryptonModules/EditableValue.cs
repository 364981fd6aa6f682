/*
 * Holds a value that outside code may replace only while no user edit is open. Guard sets the
 * editing flag and then refreshes the UI, so the refresh already sees the flag. Disposing the
 * returned object clears the flag and refreshes again, and after that Reset works again.
 */
using ValneMex;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules
{
    internal class EditableValue<T>
    {
        public T Value { get; private set; }

        public bool UserIsEditingValue { get; private set; }

        Action UpdateUI;

        public EditableValue(T initialValue, Action updateUiMethod)
        {
            UpdateUI = updateUiMethod;
            UserIsEditingValue = false;
            Reset(initialValue);
        }

        public void Reset(T value)
        {
            // While a guard is open the new value is dropped after logging, so Value keeps its old
            // contents.
            if (UserIsEditingValue)
            {
                Log.Error("Cannot change value while user is editing value");
                return;
            }

            Value = value;
        }

        public IDisposable Guard()
        {
            var holder = new GuardHolder(this);
            UpdateUI();
            return holder;
        }

        private sealed class GuardHolder : IDisposable
        {
            private readonly EditableValue<T> mGuardable;

            public GuardHolder(EditableValue<T> guardable)
            {
                mGuardable = guardable;
                mGuardable.UserIsEditingValue = true;
            }

            public void Dispose()
            {
                mGuardable.UserIsEditingValue = false;
                mGuardable.UpdateUI();
            }
        }
    }
}
