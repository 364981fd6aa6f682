/*
 * Runs a background loop that raises three tick events at fast, slow and very slow rates, and
 * tracks whether the user is present. Base pacing is a 2500 ms wait per loop. The wait is
 * multiplied by a native idle factor only when the user is absent and the console is closed.
 * Presence and console callbacks recompute the wait and signal an AutoResetEvent, so the loop
 * wakes and uses the new value at once. Slow and very slow ticks are counted in loop passes, not
 * in time, so they stretch when idle. All events are raised on the worker thread.
 */
using System;
using System.Threading;
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.UI;

namespace IXVEVO.SecurityDashboard.KryptonModules.Timer;

internal class TimerService : IStartWhenHostReady, ITimerService, IUserPresenceHandler
{
    private const int kActivePollInterval = 2500;

    /// <summary>
    /// Created in Start and kept in this field.
    /// </summary>
    private UserPresenceObserver? mUserPresenceObserver;
    private int                   mPollInterval      = kActivePollInterval;
    /// <summary>
    /// Signalled by UpdatePollInterval to cut the current wait short.
    /// </summary>
    private AutoResetEvent        mPollIntervalChanged = new AutoResetEvent(false);
    /// <summary>
    /// Starts true, so the user counts as present until a presence event says otherwise.
    /// </summary>
    private bool                  mUserPresent       = true;
    private bool                  mConsoleOpen;

    private Thread? mThread;

    /// <summary>
    /// Raised from the worker thread. Handlers that touch UI must marshal to the dispatcher
    /// themselves.
    /// </summary>
    public event EventHandler? OnFastTick;
    public event EventHandler? OnSlowTick;
    public event EventHandler? OnVerySlowTick;

    public TimerService(IConsoleWindowState consoleWindowState)
    {
        if (!KryptonUtils.AllowModuleToRun())
            return;

        // When the module is not allowed to run, console state is never tracked and mConsoleOpen
        // stays false.
        consoleWindowState.ConsoleActivated    += OnConsoleActivated;
        consoleWindowState.ConsoleDeactivated  += OnConsoleDeactivated;
    }

    public void Start()
    {
        if (!KryptonUtils.AllowModuleToRun())
            return;

        // IsBackground keeps this endless loop from holding the process open at exit.
        mThread = new Thread(ThreadFunc) { IsBackground = true };
        mThread.Start();

        // The observer is registered after the thread starts, so the first ticks use the default
        // present state.
        mUserPresenceObserver = new UserPresenceObserver();
        mUserPresenceObserver.RegisterForNotifications();
        mUserPresenceObserver.SetHandler(this);
    }

    public void OnUserPresenceEvent(bool userPresent)
    {
        mUserPresent = userPresent;
        UpdatePollInterval();
        Log.Debug("Poll interval updated to " + mPollInterval + "ms after user presence event");
    }

    public bool IsUserPresent()
    {
        // CloudRegistrationCheck and DisabledWarningCheck read this to hold back toasts.
        return mUserPresent;
    }

    public void OnConsoleActivated()
    {
        mConsoleOpen = true;
        UpdatePollInterval();
        Log.Debug("Poll interval updated to " + mPollInterval + "ms after console opened");
    }

    public void OnConsoleDeactivated()
    {
        mConsoleOpen = false;
        UpdatePollInterval();
        Log.Debug("Poll interval updated to " + mPollInterval + "ms after console closed");
    }

    private void UpdatePollInterval()
    {
        // Resetting to the base first keeps repeated idle events from compounding. With a factor
        // of 4, the result is always 10000 ms, not 40000.
        mPollInterval = kActivePollInterval;

        // For idle intervals
        if (!mUserPresent && !mConsoleOpen)
        {
            int idleFactor = CppLibs.GetIdleFactor();
            mPollInterval *= idleFactor;
        }
        // Without this signal, a change would only take effect after the old wait ends, which
        // could be a long idle wait.
        mPollIntervalChanged.Set();
    }

    private void ThreadFunc()
    {
        // Starting at 0 makes the slow and very slow events fire on the first pass too.
        int i = 0;
        for ( ; ; )
        {
            // Tick every 2.5s
            OnFastTick?.Invoke(this, null);

            // Tick every 60s
            if (i % 24 == 0)
            {
                OnSlowTick?.Invoke(this, null);

                // Tick every 1800s
                if (i % 720 == 0)
                {
                    OnVerySlowTick?.Invoke(this, null);
                }
            }

            // WaitOne returns early when the interval changes. i still advances, so an early wake
            // counts as a full pass toward slow ticks.
            mPollIntervalChanged.WaitOne(mPollInterval);
            i++;
        }
        // ReSharper disable once FunctionNeverReturns
    }
}
