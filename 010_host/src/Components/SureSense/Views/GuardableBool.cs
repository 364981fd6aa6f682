/*
 * Holds a boolean that can be overridden for a while. Guard stores the current value, applies the
 * new one and returns a handle whose disposal writes the stored value back, so a using block
 * restores it even on an exception.
 */
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views;

internal class GuardableBool(bool value)
{
    public bool Value
    {
        get;
        private set;
    } = value;

    private sealed class GuardHolder(GuardableBool guardable) : IDisposable
    {
        private readonly GuardableBool mGuardable = guardable;
        private readonly bool mOriginalValue = guardable.Value;

        public void Dispose() => mGuardable.Value = mOriginalValue;
    }

    public IDisposable Guard(bool newValue)
    {
        // The holder must be created before the assignment so it captures the old value; for
        // example, false becomes true and returns to false on disposal.
        var holder = new GuardHolder(this);
        Value = newValue;

        return holder;
    }
}
