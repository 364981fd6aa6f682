/*
 * Exposes three tick events at different rates, plus a check for whether the user is present.
 */
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Timer
{
    public interface ITimerService
    {
        event EventHandler OnFastTick;
        event EventHandler OnSlowTick;
        event EventHandler OnVerySlowTick;

        bool IsUserPresent();
    }
}
