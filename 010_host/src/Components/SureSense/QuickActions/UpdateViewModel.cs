/*
 * Backs a quick-action panel that shows the definition-update status and lets the user start an
 * update. While the screen is active, it listens to the service's update event and to system
 * preference changes. Each event re-reads the service state or the current theme and writes it
 * into notifying properties that the view binds to.
 */
using System;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Microsoft.Win32;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions;

internal class UpdateViewModel : Screen
{
    private readonly ISureSenseService mService;
    private string mSureSenseLogo = "";
    private string mButtonContent = Resources.Resources.QuickAction_SureSenseDefs_StartUpdate;
    private string mLastUpdated = "";
    private bool mShowLastUpdated = false;
    /// <summary>
    /// These two flags start out opposite, and OnUpdateChanged always sets them as each other's
    /// negation.
    /// </summary>
    private bool mIsUpdating = false;
    private bool mNotUpdating = true;

    public UpdateViewModel(ISureSenseService service)
    {
        mService = service;
    }

    protected override void OnActivate()
    {
        UpdateLogo();
        SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        mService.OnUpdateChanged += OnUpdateChanged;
        // Runs the handler once by hand so the panel shows the current state straight away, rather
        // than waiting for the service's next event; the handler ignores its arguments, so nulls
        // are passed.
        OnUpdateChanged(null, null!);
    }

    protected override void OnDeactivate()
    {
        // SystemEvents is static, so without this removal the handler would keep the view model
        // alive and would still run after the screen closes.
        SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        mService.OnUpdateChanged -= OnUpdateChanged;
    }

    private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only preference categories that affect the theme reload the logo; all other changes are
        // ignored.
        if (ThemeHelper.RequiresThemeChange(e.Category))
        {
            UpdateLogo();
        }
    }

    private void OnUpdateChanged(object sender, EventArgs args)
    {
        IsUpdating = mService.UpdateInProgress();
        // This reads the IsUpdating value just assigned, so it must stay after the line above.
        NotUpdating = !IsUpdating;
        ButtonContent = IsUpdating ? Resources.Resources.QuickAction_SureSenseDefs_Updating : Resources.Resources.QuickAction_SureSenseDefs_StartUpdate;
        LastUpdated = mService.LastUpdated();
        // An empty string from the service hides the timestamp line; any other value shows it.
        ShowLastUpdated = LastUpdated != "";
    }

    private void UpdateLogo()
    {
        // Picks the high-contrast image when the dark high-contrast theme is active, and the
        // normal image otherwise.
        SureSenseLogo = ThemeHelper.UseHighContrastDarkTheme()
            ? "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense_HC.png"
            : "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense.png"
            ;
    }

    public string SureSenseLogo
    {
        get => mSureSenseLogo;
        set
        {
            SetAndNotify(ref mSureSenseLogo, value);
        }
    }

    public string ButtonContent
    {
        get => mButtonContent;
        set
        {
            SetAndNotify(ref mButtonContent, value);
        }
    }

    public string LastUpdated
    {
        get => mLastUpdated;
        set
        {
            SetAndNotify(ref mLastUpdated, value);
        }
    }

    public bool ShowLastUpdated
    {
        get => mShowLastUpdated;
        set
        {
            SetAndNotify(ref mShowLastUpdated, value);
        }
    }
    public bool IsUpdating
    {
        get => mIsUpdating;
        set
        {
            SetAndNotify(ref mIsUpdating, value);
        }
    }

    public bool NotUpdating
    {
        get => mNotUpdating;
        set
        {
            SetAndNotify(ref mNotUpdating, value);
        }
    }

    public void StartUpdate()
    {
        // The label and flags are not changed here; they change only when OnUpdateChanged next
        // runs.
        ValneMex.Log.Event("Update button clicked");
        mService.StartUpdate();
    }
}
