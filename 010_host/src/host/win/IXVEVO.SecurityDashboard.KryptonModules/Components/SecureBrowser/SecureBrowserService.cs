/*
 * Keeps the browser tile and tray menu entry in line with policy and product state. Start runs one
 * check immediately and then repeats it on every slow timer tick. Each check combines
 * ShouldShowModule with two UserInteraction property flags and pushes the results to the host. The
 * last tile state and tray item state are cached, so the host is only called when a value changes.
 * OpenSecureBrowser launches the browser process on a background task and shows an error box on
 * the caller's context if the launch reports failure.
 */
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser
{
    public sealed class SecureBrowserService : IStartWhenHostReady, ISecureBrowserService
    {
        private readonly IModuleLogger<SecureBrowserModule> mModuleLogger;
        private readonly IModuleUpdateState mModuleUpdateState;
        private readonly IModuleContextMenu mModuleContextMenu;
        private readonly IConsoleWindowService mConsoleWindowService;
        private readonly ITimerService mTimerService;
        /// <summary>
        /// Null until the first tick, so the first UpdateModuleVisibility call always pushes a
        /// state, even Hidden.
        /// </summary>
        private ModuleState? mPrevModuleState = null;
        /// <summary>
        /// Starts false, so a first check that hides the item does nothing. Only a change to true
        /// adds the item.
        /// </summary>
        private bool mTrayMenuItemState = false;

        public event EventHandler? OnSettingChanged;

        public SecureBrowserService(IModuleLogger<SecureBrowserModule> moduleLogger, IModuleUpdateState moduleUpdateState, IModuleContextMenu moduleContextMenu, IConsoleWindowService consoleWindowService, ITimerService timerService)
        {
            mModuleLogger = moduleLogger;
            mModuleUpdateState = moduleUpdateState;
            mModuleContextMenu = moduleContextMenu;
            mConsoleWindowService = consoleWindowService;
            mTimerService = timerService;

            KryptonUtils.AllowModuleToRun();
        }

        public void Start()
        {
            // If either gate fails, no tick handler is subscribed and this service never pushes
            // tile or tray state.
            if (!KryptonUtils.AllowModuleToRun()) { return; }
            if (CppLibs.IsEnterpriseProduct()) { return; }

            // Immediate first check so the tile and tray reflect the current state without waiting
            // for the first slow tick.
            Timer_OnTick(null, null);

            mTimerService.OnSlowTick += Timer_OnTick;
        }
        private void NotifySettingChanged() => OnSettingChanged?.Invoke(this, null);
        private void Timer_OnTick(object? sender, EventArgs? e)
        {
            try
            {
                // The shared gate is computed once per tick so the tray and tile decisions agree.
                bool allow = ShouldShowModule();

                bool showTray = allow && CppLibs.GetPropertyBoolean("UserInteraction.ShowSecureBrowserTrayIconMenuItem");
                UpdateTrayIcon(showTray);

                bool showModule = allow && CppLibs.GetPropertyBoolean("UserInteraction.ShowSecureBrowserTile");
                UpdateModuleVisibility(showModule);
            }
            catch (Exception ex)
            {
                // A native query that throws is logged. Cached states keep their last values, and
                // the next tick tries again.
                Log.Error("Exception updating Secure Browser state: " + ex.Message);
            }
        }
        /// <summary>
        /// All five conditions must hold. Because &amp;&amp; short-circuits, later native calls are
        /// skipped once one condition fails.
        /// </summary>
        public static bool ShouldShowModule() =>
            KryptonUtils.AllowModuleToRun() &&
            !CppLibs.IsEnterpriseProduct() &&
            !CppLibs.IsIsolationPassive() &&
            CppLibs.IsvSentryEnabledByPolicy() &&
            Utils.ShowSecureBrowserIntegration();
        private void UpdateModuleVisibility(bool allow)
        {
            ModuleState state = allow ? ModuleState.Visible : ModuleState.Hidden;

            // The nullable comparison treats null as different from both Visible and Hidden, so
            // the first call always sends.
            if (state != mPrevModuleState)
            {
                mModuleUpdateState.UpdateState(SecureBrowserModuleInfo.Instance.SdkIdentifier, state);
                mPrevModuleState = state;
            }
        }

        private void UpdateTrayIcon(bool allow)
        {
            // The tray item additionally requires product activation, which the tile does not.
            bool show = allow && CppLibs.IsProductActivated();
            bool prevState = mTrayMenuItemState;
            mTrayMenuItemState = show;
            // Example: previous false and now true, so the item is built with its label and click
            // handler and then sent. Previous true and now false, so it is removed. Equal values
            // cause no host call.
            if (mTrayMenuItemState != prevState) //Only update when state changes
            {
                // The same id and SDK identifier are used for adding and removing, so a removal
                // matches the item added earlier.
                ContextMenuItem secureBrowseItem = ContextMenuItem.Create("secure-browser-open", SecureBrowserModuleInfo.Instance.SdkIdentifier);
                if (mTrayMenuItemState)
                {
                    EventHandler eventHandler = async (_, _) =>
                    {
                        Log.Event("Open Secure Browser menu clicked");
                        await OpenSecureBrowser();
                    };

                    secureBrowseItem.WithLabel(Resources.Resources.TrayMenu_SecureBrowser_Open).WithClickEvent(eventHandler);
                    mModuleContextMenu.UpdateModuleContextMenuItem(secureBrowseItem);
                }
                else
                {
                    mModuleContextMenu.RemoveModuleContextMenuItem(secureBrowseItem);
                }
            }
        }

        private void UpdateSettings()
        {

        }

        public async Task OpenSecureBrowser()
        {
            Log.Debug("Open Secure Browser request");
            // The process spawn runs on a thread-pool thread and returns whether the launch
            // succeeded.
            await Task.Run(() =>
            {
                return Utils.Spawn(Utils.InstallLaunchDir() + @"servers\chrome.exe", "", true);
            }).ContinueWith(previous =>
            {
                // If the spawn threw, Result rethrows inside the continuation and the task
                // returned from OpenSecureBrowser faults.
                if (!previous.Result)
                {
                    MessageBox.Show(Resources.Resources.FailedToOpen_SecureBrowser, ValneMex.Properties.Resources.DisplayName_SecureBrowser, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
