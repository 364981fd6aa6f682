/*
 * Wraps a per-user device service interface obtained from a native DLL through P/Invoke, and
 * forwards each call to it unchanged. Load is the only way to build an instance because the
 * constructor is private. It asks the native export for the current user's service and turns a
 * non-success return into a COMException. It falls back to a DummyDeviceServicePerUser when the
 * DLL or its entry point cannot be found. Callers therefore work through IDeviceServicePerUser and
 * may receive either implementation.
 */
using System;
using System.Runtime.InteropServices;

namespace WeldeLio
{
    public class DeviceServicePerUser : IDeviceServicePerUser
    {
        // COM constants
        private const int S_OK = 0;

        // DeviceServicePerUser fields
        private readonly ManageabilityLib.IBrDeviceServicePerUser service;

        // Load wrappers
        [DllImport("..\\BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCurrentUserService(out ManageabilityLib.IBrDeviceServicePerUser service);

        public static IDeviceServicePerUser Load()
        {
            try
            {
                ManageabilityLib.IBrDeviceServicePerUser service = null;
                var result = GetCurrentUserService(out service);
                // Any non-zero return counts as failure, including positive success codes such as
                // S_FALSE. The COMException thrown here is not matched by the filter below, so it
                // propagates to the caller of Load.
                if (result != S_OK)
                {
                    throw new COMException("GetCurrentUserService failed", result);
                }
                return new DeviceServicePerUser(service);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Only a missing DLL or a missing export reaches this fallback. The dummy ignores
                // download notifications and reports 0 for every query, so the host keeps running
                // without the native service.
                Utils.LogUtils.LogWarning($"The device service cannot be loaded, using DummyDeviceServicePerUser: {e.Message}");
                return new DummyDeviceServicePerUser();
            } 
        }

        public void BrowserDownloadCreated(string url, string file)
        {
            service.BrowserDownloadCreated(url, file);
        }

        public void BrowserDownloadComplete(string url, string file)
        {
            service.BrowserDownloadComplete(url, file);
        }

        public void IsFileURLTrusted(string fileUrlSpec, out int isTrusted)
        {
            service.IsFileURLTrusted(fileUrlSpec, out isTrusted);
        }

        public void LaunchSecureBrowser(string url)
        {
            service.LaunchSecureBrowser(url);
        }

        public void GetIsEnterpriseProduct(out int value)
        {
            service.GetIsEnterpriseProduct(out value);
        }

        public void GetIsProTrialProduct(out int value)
        {
            service.GetIsProTrialProduct(out value);
        }

        public void GetIsProKodiakProduct(out int value)
        {
            service.GetIsProKodiakProduct(out value);
        }

        public void GetIsProDaasProduct(out int value)
        {
            service.GetIsProDaasProduct(out value);
        }

        public void GetIsHPConsumerMachine(out int value)
        {
            service.GetIsHPConsumerMachine(out value);
        }

        /// <summary>
        /// The service reference is stored as given, with no null check; every public method
        /// dereferences it.
        /// </summary>
        private DeviceServicePerUser(ManageabilityLib.IBrDeviceServicePerUser service)
        {
            this.service = service;
        }

    }
}
