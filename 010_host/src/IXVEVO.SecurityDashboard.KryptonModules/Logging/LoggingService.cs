using ValneMex;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Logging
{
    internal class LoggingService : ILoggingService        
    {
        public event EventHandler OnLoggingChanged;

        public LoggingService()
        {
        }

        /// <summary>
        /// Enable or disable logging
        /// </summary>
        /// <param name="enable">True to enable</param>
        public void EnableLogging(bool enable)
        {
            // No-op when logging is already in the requested state. Nothing is written and no
            // event is raised.
            if (enable == IsLoggingEnabled())
            {
                return;
            }

            Log.Debug($"Enable logging request - {enable}");
            using (DeviceServiceSM service = new DeviceServiceSM(DeviceServiceSM.PollThread.Main))
            {
                service.Fetch();
                // Level 0 enables logging and 10 disables it. This matches the "< 10" test in
                // IsLoggingEnabled.
                service.BrSetLogLevelConfig(enable ? 0 : 10);

                // Raised after the new level has been written, while the service is still open.
                OnLoggingChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Check if logging is enabled
        /// </summary>
        /// <returns>True if enabled</returns>
        public bool IsLoggingEnabled()
        {
            // Any level below 10 counts as enabled.
            return CppLibs.GetPropertyInteger("LogLevel") < 10;
        }

        /// <summary>
        /// Check if logging is unlocked
        /// </summary>
        /// <returns>True if unlocked - not locked by policy</returns>
        public bool IsLoggingUnlocked()
        {
            return !CppLibs.PropertyIsConfiguredByPolicy("LogLevel");
        }
    }
}
