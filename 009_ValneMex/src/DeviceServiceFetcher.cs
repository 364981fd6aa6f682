/*
 * Fetches the current user's device service object and hands it to a callback supplied at
 * construction, either on the caller's thread or on a background thread. Failures are logged at
 * debug level and reported as false rather than thrown.
 */
using ManageabilityLib;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValneMex
{
    public class DeviceServiceFetcher
    {
        public delegate void OnServiceFetched(BrDeviceServicePerUser service);
        private OnServiceFetched mCallback;

        public DeviceServiceFetcher(OnServiceFetched callback)
        {
            mCallback = callback;
        }

        [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int GetCurrentUserService(out ManageabilityLib.IBrDeviceServicePerUser s);

        /// <summary>
        /// Uses its own P/Invoke declaration and returns null instead of throwing when the status
        /// code is nonzero.
        /// </summary>
        private BrDeviceServicePerUser QueryBrDeviceServiceCOM()
        {
            ManageabilityLib.IBrDeviceServicePerUser sessionObj;

            int hr = DeviceServiceStandIn.Comm.GetCurrentUserService(GetCurrentUserService, out sessionObj, m => Log.Warn(m));
            if (hr != 0)
            {
                Log.Debug("GetCurrentUserService returned error result: " + hr);
                return null;
            }

            // The as-cast yields null if the object is not a BrDeviceServicePerUser, and the
            // caller treats that the same as a failed fetch.
            return sessionObj as BrDeviceServicePerUser;
        }

        public bool FetchUserDeviceService()
        {
            try
            {
                BrDeviceServicePerUser service = QueryBrDeviceServiceCOM();
                if (service != null)
                {
                    Log.Verbose("Service fetched successfully");
                    // The callback runs inside the try, so an exception from it, including a null
                    // mCallback, is logged and turns the result into false.
                    mCallback(service);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Could not fetch user service: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs the fetch on a background thread that does not keep the process alive; the bool
        /// result is discarded, so the callback firing is the only sign of success.
        /// </summary>
        public void BeginFetchUserDeviceService()
        {
            new Thread(new ThreadStart(FetchUserDeviceServiceThread))
            {
                IsBackground = true,
            }.Start();
        }

        private void FetchUserDeviceServiceThread()
        {
            try
            {

                FetchUserDeviceService();
                Log.Verbose("Finished");
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error:" + e.Message);
            }
        }
    }
}
