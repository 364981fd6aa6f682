/*
 * Lets callers turn logging on or off, ask whether it is on or unlocked, and observe changes.
 */
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Logging
{
    public interface ILoggingService
    {
        event EventHandler OnLoggingChanged;

        void EnableLogging(bool enable);
        bool IsLoggingEnabled();
        bool IsLoggingUnlocked();
    }
}
