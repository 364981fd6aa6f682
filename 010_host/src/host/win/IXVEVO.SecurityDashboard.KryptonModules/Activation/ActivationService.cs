/*
 * Activates the device through DeviceServiceSM on two occasions, host start and first console
 * activation, each on a thread-pool task. It also tracks whether the console window is open. The
 * constructor and Start both return early when KryptonUtils.AllowModuleToRun is false.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.UI;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Activation
{
    internal class ActivationService : IStartWhenHostReady, IConsoleWindowService
    {
        private bool mConsoleOpen = false;

        /// <summary>
        /// When the module may not run, no window events are hooked up, so ConsoleOpen keeps
        /// returning false and OnFirstActivation is never raised.
        /// </summary>
        public ActivationService(IConsoleWindowState consoleWindowState)
        {
            if (KryptonUtils.AllowModuleToRun() == false)
            {
                return;
            }


            consoleWindowState.FirstActivation += OnFirstActivation;
            consoleWindowState.ConsoleActivated += OnConsoleActivated;
            consoleWindowState.ConsoleDeactivated += OnConsoleDeactivated;
        }

        public void Start()
        {
            if (KryptonUtils.AllowModuleToRun() == false)
            {
                return;
            }

            // A fresh DeviceServiceSM is fetched before activation, and the using declaration
            // disposes it when the task ends. The task is not awaited, so Start returns at once
            // and any exception stays on the task.
            Task.Run(() =>
            {
                using var ds = new DeviceServiceSM(DeviceServiceSM.PollThread.PollSMinProcess);
                ds.Fetch();
                ds.BrActivateIfAppsInstalled();
            });
        }

        /// <summary>
        /// Follows the same fetch-then-activate sequence as Start but makes a different activation
        /// call, and it runs even if AllowModuleToRun is false.
        /// </summary>
        public void OnFirstActivation()
        {
            Task.Run(() =>
            {
                using var ds = new DeviceServiceSM(DeviceServiceSM.PollThread.PollSMinProcess);
                ds.Fetch();
                ds.BrActivateIfNotInFactory();
            });
        }

        public void OnConsoleActivated()
        {
            Log.Debug("Console window opened");
            mConsoleOpen = true;
        }

        public void OnConsoleDeactivated()
        {
            Log.Debug("Console window closed");
            mConsoleOpen = false;
        }

        public bool ConsoleOpen()
        {
            return mConsoleOpen;
        }
    }
}
