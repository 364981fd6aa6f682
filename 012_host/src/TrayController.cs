/*
 * Connects a device-service state machine that polls on its own thread to the ITray it was built
 * with. It forwards state changes to ApplyState and readiness to OnReady. On each poll it checks
 * the logging level and then asks the tray to refresh its state.
 */
using System;
using ValneMex;

namespace QuaraTec
{
    public class TrayController : ITrayController
    {
        private readonly ITray mInstance;
        private Threads mThreads;
        private DeviceServiceSM mDeviceService;
        BrUserState mLastState;
        bool? mLoggingEnabled;
        /// <summary>
        /// Both flags are read once when the controller is constructed, and are not re-read on
        /// later polls.
        /// </summary>
        bool mManagedUser = CppLibs.IsManagedUser();
        bool mHPTestMachine = CppLibs.IsHPTestMachine();

        public TrayController(ITray instance)
        {
            mInstance = instance;
        }

        /// <summary>
        /// The handlers are attached before BeginFetch, so the first state change is not missed.
        /// </summary>
        public void StartFetchingState(Threads threads)
        {
            mThreads = threads;
            mDeviceService = new DeviceServiceSM(DeviceServiceSM.PollThread.OwnThread);
            mDeviceService.OnStateChanged += DeviceServiceStateChanged;
            mDeviceService.OnServiceReady += mDeviceService_OnServiceReady;
            mDeviceService.OnPoll += mDeviceService_OnPoll;
            mDeviceService.BeginFetch();
        }

        public void StopFetchingState()
        {
            mDeviceService.StopAll();
            mDeviceService.OnStateChanged -= DeviceServiceStateChanged;
        }

        public void SetSureSenseLicenseResult(bool accepted)
        {
            using (SureSenseInterfaceService sureSense = new SureSenseInterfaceService())
            {
                sureSense.SetLicenseResult(accepted);
            }
        }

        public void LaunchEula()
        {
            Utils.OpenEula();
        }

        protected void mDeviceService_OnServiceReady(object sender, EventArgs e)
        {
            mInstance.OnReady();
        }

        protected void mDeviceService_OnPoll(object sender, EventArgs e)
        {
            CheckLogging();
            mInstance.RefreshState();
        }

        protected void DeviceServiceStateChanged(object sender, DeviceServiceSM.StateChangedArgs e)
        {
            mLastState = e.State;
            mInstance.ApplyState(e.State, e.Health);
        }

        /// <summary>
        /// Skipped for the excluded user and machine kinds, unactivated products and demo mode. A
        /// level below 10 counts as logging on. The first check always notifies the tray, and later
        /// checks notify only when the value flips. For example, levels 5 then 20 give a show and
        /// then a hide.
        /// </summary>
        private void CheckLogging()
        {
            if (mManagedUser || mHPTestMachine || !CppLibs.IsProductActivated() || CppLibs.IsRetailDemoMode())
            {
                return;
            }
            bool isLoggingEnabled = CppLibs.GetPropertyInteger("LogLevel") < 10;
            if ((!mLoggingEnabled.HasValue) || (mLoggingEnabled.Value != isLoggingEnabled))
            {
                bool fromPolicy = CppLibs.PropertyIsConfiguredByPolicy("LogLevel");
                mInstance.LoggingEnabled(isLoggingEnabled, fromPolicy);
            }
            mLoggingEnabled = isLoggingEnabled;
        }
    }
}
