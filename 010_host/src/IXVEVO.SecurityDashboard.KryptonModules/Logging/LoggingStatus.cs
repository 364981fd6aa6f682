using System;
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.Sdk.Services;

namespace IXVEVO.SecurityDashboard.KryptonModules.Logging;

/// <summary>
/// Monitors for changes in logging state and sends messages to Neo
/// </summary>
public class LoggingStatus
{
    private readonly IModuleLoggingStatus mModuleLoggingStatus;
    private readonly ILoggingService mLoggingService;
    private readonly SdkIdentifier mSdkIdentifier;
    /// <summary>
    /// Both start as null, so the first Update always reports both states.
    /// </summary>
    private bool? mPrevEnabled = null;
    private bool? mPrevUnlocked = null;

    /// <summary>
    /// Constructor
    /// </summary>
    public LoggingStatus(IModuleLoggingStatus moduleLoggingStatus, ILoggingService loggingService, SdkIdentifier sdkIdentifier)
    {
        mModuleLoggingStatus = moduleLoggingStatus;
        mLoggingService = loggingService;
        mSdkIdentifier = sdkIdentifier;
        // Every level change made through the logging service pushes a fresh Update.
        mLoggingService.OnLoggingChanged += OnLoggingChanged;
    }

    /// <summary>
    /// Update state ready for Neo to request
    /// </summary>
    /// <param name="sender">Ignored event handler parameter</param>
    /// <param name="args">Ignored event handler parameter</param>
    public void OnLoggingChanged(object sender, EventArgs args)
    {
        Update();
    }

    /// <summary>
    /// Update module logging state
    /// </summary>
    public void Update()
    {
        // Only changed values are reported. The cached value is stored after the report call, so a
        // call that throws is retried on the next Update.
        try
        {
            bool enabled = mLoggingService.IsLoggingEnabled();
            if (enabled != mPrevEnabled)
            {
                mModuleLoggingStatus.UpdateEnabledStatus(mSdkIdentifier, enabled);
                mPrevEnabled = enabled;
            }

            bool unlocked = mLoggingService.IsLoggingUnlocked();
            if(unlocked != mPrevUnlocked)
            {
                mModuleLoggingStatus.UpdateUnlockedStatus(mSdkIdentifier, unlocked);
                mPrevUnlocked = unlocked;
            }
        }
        catch(Exception ex)
        {
            // Errors are logged and swallowed so the event handler never throws back into
            // LoggingService.
            ValneMex.Log.Error($"Exception updating logging state: {ex.Message}");
        }
    }
}
