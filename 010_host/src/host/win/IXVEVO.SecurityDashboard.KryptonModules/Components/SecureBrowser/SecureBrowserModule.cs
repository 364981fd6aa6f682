/*
 * Shows a dashboard status card for the browser component along with its version string. On load,
 * it registers the healthy-state card images and captures the current synchronization context as a
 * task scheduler. It then reads the version once immediately and again every five minutes from a
 * thread-pool timer. Each read calls the native version query on a background task and writes
 * DisplayVersion back through the captured scheduler. An interlocked flag allows only one read to
 * be in flight at a time. Unload disposes the timer.
 */
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser.Views;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser
{
    public sealed class SecureBrowserModule : StatusModule<SettingsViewModel>, IStateModule, IHaveDisplayName, IHavePreferredDisplayRank, IHaveDisplayVersion
    {
        /// <summary>
        /// Calls UpdateDisplayVersion on a thread-pool thread. It is created in OnLoad and disposed
        /// and cleared in OnUnload.
        /// </summary>
        private System.Threading.Timer mUpdateTimer      = null;
        /// <summary>
        /// Holds 0 while idle and 1 while a version read is running. It is swapped atomically, so a
        /// timer tick that overlaps a slow read returns early.
        /// </summary>
        private int            mUpdateInProgress = 0;
        /// <summary>
        /// Scheduler for the context that was active during OnLoad; the continuation that sets
        /// DisplayVersion runs on it. It stays null until OnLoad.
        /// </summary>
        private TaskScheduler? mTaskScheduler    = null;

        public ModuleState State { get; set; } = ModuleState.Hidden;

        public SecureBrowserModule(SettingsViewModel settingsViewModel) :
            base(SecureBrowserModuleInfo.Instance.SdkIdentifier, SecureBrowserModuleInfo.Instance.Version, "IXVEVO Sure Click Secure Browser", settingsViewModel, new Uri("pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/HPSecureBrowser.png"))
        {
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            string assemblyPathPrefix = "pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/";

            RegisterCardImages(ApplicationHealth.Healthy, new Uri(assemblyPathPrefix + "HPSecureBrowser.png"), new Uri(assemblyPathPrefix + "HPSecureBrowser_HC.png"));

            // Must be captured before the first UpdateDisplayVersion call, because that call hands
            // this scheduler to ContinueWith.
            mTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            UpdateDisplayVersion();

            TimeSpan updateTime = TimeSpan.FromMinutes(5);
            // Due time and period are both five minutes, so the first timed refresh comes five
            // minutes after the immediate one above.
            mUpdateTimer = new System.Threading.Timer(_ => UpdateDisplayVersion(), null, updateTime, updateTime);
        }
        protected override void OnUnload()
        {
            // Stops further periodic refreshes. A read that has already started still completes
            // and sets DisplayVersion.
            mUpdateTimer?.Dispose();
            mUpdateTimer = null;

            base.OnUnload();
        }
        private void UpdateDisplayVersion()
        {
            try
            {
                // Exchange returns the old value. A 1 means another read is still running, so this
                // call does nothing. A 0 means this call now owns the flag and its continuation
                // must clear it.
                if (Interlocked.Exchange(ref mUpdateInProgress, 1) != 0)
                {
                    return;
                }
                Task.Run(() =>
                {
                    // Falls back to the localized unknown text when the native query throws, so
                    // the continuation always has a string to show.
                    string version = ValneMex.Properties.Resources.Unknown;
                    try
                    {
                        version = ValneMex.CppLibs.SecureBrowserVersion();
                    }
                    catch (Exception ex)
                    {
                        ValneMex.Log.Error("Failed to get Secure Browser version: " + ex.Message);
                    }
                    return version;
                }).ContinueWith(previous =>
                {
                    try
                    {
                        // The task body catches every exception, so reading Result here yields
                        // either the version or the fallback text.
                        DisplayVersion = previous.Result;
                    }
                    finally
                    {
                        // Cleared in finally so that a failure while setting the property still
                        // lets the next tick start a new read.
                        Interlocked.Exchange(ref mUpdateInProgress, 0);
                    }
                }, mTaskScheduler);
            }
            catch (Exception ex)
            {
                // Logs and swallows errors raised while starting the background read or scheduling
                // its continuation.
                ValneMex.Log.Error("Failed to update Secure Browser version: " + ex.Message);
            }
        }

        public override string Description => Resources.Resources.Description_SecureBrowser;

        public string DisplayName => ValneMex.Properties.Resources.DisplayName_SecureBrowser;

        public uint PreferredDisplayRank => 310;

        /// <summary>
        /// Written only by UpdateDisplayVersion's continuation on the captured scheduler. It stays
        /// null until the first read completes.
        /// </summary>
        public string DisplayVersion { get; set; }
    }
}
