/*
 * Exposes the current user's device service COM object as static calls that return plain .NET
 * values. Each public method first calls EnsureDS, which fetches the object through the native
 * GetCurrentUserService export once per thread and keeps it in the thread-static mLocalDS. The
 * method then forwards one interface call and turns int flags into bool. Failing to get the object
 * raises COMException from EnsureDS. Three desktop-app checks work differently: private Impl
 * methods compute them, and the results sit in shared static fields that are refreshed at most
 * once per UTC minute under a lock.
 */
using System;
using System.Runtime.InteropServices;
using ManageabilityLib;

namespace ValneMex
{
    public class CppLibs
    {
        /*
          These functions get the current user's device service COM object and then use it
          to call the functions that get the information we need
        */

        [ThreadStatic] private static IBrDeviceServicePerUser mLocalDS;

        /// <summary>
        /// Native export that returns an int status and hands the interface back through the out
        /// parameter; it is passed as a method group to DeviceServiceStandIn.Comm instead of being
        /// called directly.
        /// </summary>
        [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int GetCurrentUserService(out IBrDeviceServicePerUser s);

        /// <summary>
        /// Native counterpart that releases the native strings and arrays held by a
        /// LicenseInformation; GetLicenseInformation reaches it through
        /// FreeNativeLicenseInformation.
        /// </summary>
        [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int FreeLicenseInformation(ref LicenseInformation s);

        /// <summary>
        /// Because mLocalDS is [ThreadStatic], each thread starts with null and performs its own
        /// fetch here, so an object fetched on one thread is never reused on another.
        /// </summary>
        private static void EnsureDS()
        {
            // Once a thread holds a non-null object, this class never fetches again on that
            // thread, even if later calls on it fail.
            if (mLocalDS != null)
            {
                return;
            }

            // Warnings raised during the fetch go to Log.Warn through the lambda, while the result
            // code comes back as the return value.
            int hr = DeviceServiceStandIn.Comm.GetCurrentUserService(GetCurrentUserService, out mLocalDS, m => Log.Warn(m));
            // Any nonzero value counts as failure here, including positive codes.
            if (hr != 0)
            {
                Log.Error("GetCurrentUserService returned error result: " + hr);
                // Most public methods do not catch this, so a failed fetch reaches their callers
                // as a COMException carrying the original code.
                throw new COMException("GetCurrentUserService failed", hr);
            }
        }

        // Get the license fingerprint being used by LicenseManager
        public static string GetLicenseFingerprint()
        {
            EnsureDS();

            string fingerprint;
            mLocalDS.GetLicenseFingerprint(out fingerprint);
            // Returned without a null-to-empty fallback, unlike GetPropertyString.
            return fingerprint;
        }

        // Add a license key to the license manager
        public static bool AddLicenseKey(string key)
        {
            // EnsureDS sits outside the try, so a failed fetch throws instead of returning false.
            EnsureDS();

            try
            {
                mLocalDS.AddLicenseKey(key);
                return true;
            }
            catch (COMException)
            {
                // Only COM errors from the add call itself become false; other exception types
                // still propagate.
                return false;
            }
        }

        // Get the license information of the current user
        public static BrLicenseInfo GetLicenseInformation()
        {
            // Stays null on a COM failure, which is how callers detect that the lookup failed.
            BrLicenseInfo cLicenseInfo = null;
            // Created up front so the finally block always has a value to pass for freeing, even
            // when EnsureDS or the native call throws before it is filled.
            LicenseInformation licenseInfo = new LicenseInformation();
            try
            {
                // Unlike most methods, EnsureDS runs inside the try here, so a failed fetch also
                // ends in the logged, null-returning path.
                EnsureDS();

                mLocalDS.GetLicenseInformation(out licenseInfo);
                // The conversion has to happen before the finally block, because that block
                // releases the native strings and arrays that licenseInfo refers to.
                cLicenseInfo = new BrLicenseInfo(licenseInfo);
            }
            catch (COMException e)
            {
                // Only COMException is handled; any other exception still propagates after the
                // finally block has run.
                Log.Error("GetLicenseInfo returned error result: " + e.ErrorCode);
            }
            finally
            {
                // unallocate native strings and arrays
                DeviceServiceStandIn.Comm.Free(mLocalDS, () => FreeNativeLicenseInformation(licenseInfo));
            }
            return cLicenseInfo;
        }

        /// <summary>
        /// Wraps the native free so GetLicenseInformation can pass it as a lambda; licenseInfo is
        /// handed on by ref.
        /// </summary>
        public static void FreeNativeLicenseInformation(LicenseInformation licenseInfo)
        {
            FreeLicenseInformation(ref licenseInfo);
        }

        public static void DisableLogging()
        {
            EnsureDS();

            mLocalDS.SetLogLevelConfig(10);
        }

        /// <summary>
        /// The native side reports flags as int, and this method and the flag getters below treat
        /// any nonzero value as true: 1 or -1 both give true, and only 0 gives false.
        /// </summary>
        public static bool IsHPTestMachine()
        {
            EnsureDS();

            int isHPTest;
            mLocalDS.GetIsHPTestMachine(out isHPTest);
            return isHPTest != 0;
        }

        public static bool IsHPConsumerMachine()
        {
            EnsureDS();
            int isConsumer;
            mLocalDS.GetIsHPConsumerMachine(out isConsumer);
            return isConsumer != 0;
        }

        public static bool IsEnterpriseProduct()
        {
            EnsureDS();
            int isProduct;
            mLocalDS.GetIsEnterpriseProduct(out isProduct);
            return isProduct != 0;
        }

        public static bool IsProProduct()
        {
            EnsureDS();
            int isProduct;
            mLocalDS.GetIsProProduct(out isProduct);
            return isProduct != 0;
        }

        public static bool IsProTrialProduct()
        {
            EnsureDS();
            int isProduct;
            mLocalDS.GetIsProTrialProduct(out isProduct);
            return isProduct != 0;
        }

        public static bool IsProKodiakProduct()
        {
            EnsureDS();
            int isProduct;
            mLocalDS.GetIsProKodiakProduct(out isProduct);
            return isProduct != 0;
        }

        public static bool IsProDaasProduct()
        {
            EnsureDS();
            int isProduct;
            mLocalDS.GetIsProDaasProduct(out isProduct);
            return isProduct != 0;
        }

        public static bool IsManagedUser()
        {
            EnsureDS();

            int is_managed;
            mLocalDS.GetIsManagedUser(out is_managed);
            return is_managed != 0;
        }

        public static bool IsCommonController()
        {
            EnsureDS();

            int is_common_controller;
            mLocalDS.GetIsCommonController(out is_common_controller);
            return is_common_controller != 0;
        }

        public static bool IsProductActivated()
        {
            EnsureDS();

            int is_activated;
            mLocalDS.GetIsProductActivated(out is_activated);
            return is_activated != 0;
        }

        public static bool IsProductActivatedAndFirstInitDone()
        {
            EnsureDS();

            int is_fi_done;
            mLocalDS.GetIsProductActivatedAndFirstInitDone(out is_fi_done);
            return is_fi_done != 0;
        }

        public static bool IsIsolationPassive()
        {
            EnsureDS();

            int is_passive;
            mLocalDS.GetIsIsolationPassive(out is_passive);
            return is_passive != 0;
        }

        public static bool IsIsolationWakingFromPassive()
        {
            EnsureDS();

            int is_waking;
            mLocalDS.GetIsIsolationWakingFromPassive(out is_waking);
            return is_waking != 0;
        }

        public static bool AllowWakeIsolationFromPassive()
        {
            EnsureDS();

            int allow;
            mLocalDS.GetAllowWakeIsolationFromPassive(out allow);
            return allow != 0;
        }

        public static bool AllowStatusMonitor()
        {
            return GetPropertyBoolean("vSentry.AllowStatusMonitor");
        }

        public static bool ShowStatusMonitor()
        {
            // && short-circuits, so the show property is never read when AllowStatusMonitor
            // returns false.
            return AllowStatusMonitor() && GetPropertyBoolean("UserInteraction.ShowStatusMonitor");
        }

        public static bool AllowDesktopConsole()
        {
            return GetPropertyBoolean("vSentry.AllowConsole");
        }

        public static bool AllowReminderPopups()
        {
            return GetPropertyBoolean("UserInteraction.AllowReminderPopups");
        }

        public static int GetIdleFactor()
        {
            // Returned exactly as stored, with no range check or default applied here.
            return GetPropertyInteger("UIBackend.IdleFactor");
        }

        public static int GetServerUrlValidity(string url)
        {
            EnsureDS();

            int is_valid;
            mLocalDS.GetServerUrlValidity(url, out is_valid);
            // Returns the raw native int rather than a bool, so callers see whatever value the
            // service produced.
            return is_valid;
        }

        public static bool IsvSentryEnabledByPolicy()
        {
            EnsureDS();

            int enabled;
            mLocalDS.GetIsvSentryEnabledByPolicy(out enabled);
            return enabled != 0;
        }

        public static bool IsSecureViewButtonAllowed()
        {
            EnsureDS();

            int enabled;
            mLocalDS.GetIsSecureViewButtonAllowed(out enabled);
            return enabled != 0;
        }

        public static bool IsSecureViewButtonEnabled()
        {
            EnsureDS();

            int enabled;
            mLocalDS.GetIsSecureViewButtonEnabled(out enabled);
            return enabled != 0;
        }

        public static bool ShouldShowWelcomeDialog()
        {
            EnsureDS();

            int should_show;
            mLocalDS.GetShouldShowWelcomeDialog(out should_show);
            return should_show != 0;
        }

        public static bool ShouldShowUserOptIn()
        {
            EnsureDS();

            int should_show;
            mLocalDS.GetShouldShowUserOptIn(out should_show);
            return should_show != 0;
        }

        public static bool ShouldShowSecureDocumentsIntro()
        {
            EnsureDS();

            int should_show;
            mLocalDS.GetShouldShowSecureDocumentsIntro(out should_show);
            return should_show != 0;
        }

        public static string GetPropertyString(string name)
        {
            EnsureDS();
            string value;
            mLocalDS.GetPropertyString(name, out value);
            // A null from the native side becomes "", so callers never get null from this method.
            return value ?? "";
        }

        public static bool GetPropertyBoolean(string name)
        {
            EnsureDS();
            int value;
            mLocalDS.GetPropertyBoolean(name, out value);
            return value != 0;
        }

        public static int GetPropertyInteger(string name)
        {
            EnsureDS();
            int value;
            mLocalDS.GetPropertyInteger(name, out value);
            return value;
        }

        public static string[] GetPropertyStringList(string name)
        {
            EnsureDS();
            string[] value;
            mLocalDS.GetPropertyStringList(name, out value);
            // Unlike GetPropertyString, a null array is passed through unchanged.
            return value;
        }

        /// <summary>
        /// Only two distinct values exist: every alias equals User (0) except SystemConfig, which
        /// equals Machine (1), and the value is sent to native as that int.
        /// </summary>
        public enum PropertyType
        {
            User = 0,
            Machine = 1,
            Local = User,
            LOCAL = User,
            VOLATILE = User,
            BOOL_PREF = User,
            Client = User,
            UserConfig = User,
            Persistent = User,
            Persistant = User,
            SystemConfig = Machine,
        }

        /// <summary>
        /// The default scope is Machine, so callers that omit type write with value 1.
        /// </summary>
        public static void SetProperty(string name, string value, PropertyType type = PropertyType.Machine)
        {
            EnsureDS();
            mLocalDS.SetPropertyString(name, value, (int)type);
        }

        public static void SetProperty(string name, bool value, PropertyType type = PropertyType.Machine)
        {
            EnsureDS();
            // The bool is encoded as 1 or 0 to match the int flags that the getters decode.
            mLocalDS.SetPropertyBoolean(name, value ? 1 : 0, (int)type);
        }

        public static void SetProperty(string name, int value, PropertyType type = PropertyType.Machine)
        {
            EnsureDS();
            mLocalDS.SetPropertyInteger(name, value, (int)type);
        }

        public static void SetProperty(string name, string[] value, PropertyType type = PropertyType.Machine)
        {
            EnsureDS();
            mLocalDS.SetPropertyStringList(name, value, (int)type);
        }

        public static bool PropertyIsConfiguredByPolicy(string name)
        {
            EnsureDS();

            int value;
            mLocalDS.PropertyIsConfiguredByPolicy(name, out value);
            return value != 0;
        }

        public static string GetBRMPropertyString(string name)
        {
            EnsureDS();
            string value = "";
            // The "" initializer is overwritten by the out parameter, so the coalesce on the next
            // line is what guards against null.
            mLocalDS.GetBRMProperty(name, out value);
            return value ?? "";
        }

        /// <summary>
        /// Reads the property as a string and parses it: "42" gives 42, while "", "abc" or a value
        /// beyond the long range all give 0.
        /// </summary>
        public static long GetBRMPropertyInteger(string name)
        {
            EnsureDS();
            long result = 0;

            string value = GetBRMPropertyString(name);
            // TryParse's bool result is ignored; on failure result is set to 0, which is what gets
            // returned.
            Int64.TryParse(value, out result);
            return result;
        }

        public static bool HasRetrievedPolicy()
        {
            EnsureDS();

            int has_policy;
            mLocalDS.HasRetrievedPolicy(out has_policy);
            return has_policy != 0;
        }

        public static bool HasBrLicensePresent()
        {
            EnsureDS();

            int has_license;
            mLocalDS.HasBrLicensePresent(out has_license);
            return has_license != 0;
        }

        public static bool ShouldDisableIsolationForIncompatibleProducts()
        {
            EnsureDS();

            int incompatible_state = 0;
            mLocalDS.ShouldDisableIsolationForIncompatibleProducts(out incompatible_state);
            return incompatible_state != 0;
        }

        /// <summary>
        /// These fields are shared by all threads, unlike mLocalDS, and every read-compare-write of
        /// them happens inside this lock.
        /// </summary>
        private static object mAppCheckLock = new object();
        /// <summary>
        /// -1 can never match a minute value (0–59), so the first UpdateAppStates call always
        /// computes fresh results.
        /// </summary>
        private static int mLastAppCheckMinute = -1;
        private static bool mLastOutlookUnsupported = false;
        private static bool mLastOfficeRetired = false;
        private static bool mLastAdobeRetired = false;

        /// <summary>
        /// Recomputes the three cached app states when the current UTC minute-of-hour differs from
        /// the one recorded at the last refresh.
        /// </summary>
        private static void UpdateAppStates()
        {
            // Read before taking the lock, so a thread that waits on the lock compares the minute
            // from when it arrived.
            int current_minute = DateTime.UtcNow.Minute;
            lock (mAppCheckLock)
            {
                // Calls at 10:05:10 and 10:05:50 share one refresh because both are minute 5; a
                // call at 10:06:01 triggers a new one.
                if (current_minute != mLastAppCheckMinute)
                {
                    mLastAppCheckMinute = current_minute;
                    // All three Impl calls run while the lock is held, so other threads calling
                    // any of the three public checks wait until they finish.
                    mLastOutlookUnsupported = IsOutlookUnsupportedImpl();
                    mLastOfficeRetired = IsOfficeRetiredImpl();
                    mLastAdobeRetired = IsAdobeRetiredImpl();
                }
            }
        }

        // Desktop app checks
        public static bool IsOutlookUnsupported()
        {
            // Returns the cached value, which may be up to a minute old.
            UpdateAppStates();
            return mLastOutlookUnsupported;
        }

        private static bool IsOutlookUnsupportedImpl()
        {
            try
            {
                // If the warning property is off, the native check is skipped and false is cached.
                if (!GetPropertyBoolean("UserInteraction.ShowUnsupportedOutlookWarnings"))
                {
                    return false;
                }

                EnsureDS();

                int is_outlook_unsupported;
                mLocalDS.IsOutlookUnsupported(out is_outlook_unsupported);
                return is_outlook_unsupported != 0;
            }
            catch (Exception e)
            {
                // Every exception, including a failed EnsureDS, becomes false, and that false
                // stays cached until the minute changes.
                Log.Error("Exception while checking if Outlook is unsupported: " + e.Message);
                return false;
            }
        }

        public static bool IsOfficeRetired()
        {
            UpdateAppStates();
            return mLastOfficeRetired;
        }

        private static bool IsOfficeRetiredImpl()
        {
            try
            {
                if (!GetPropertyBoolean("UserInteraction.ShowOfficeRetiredSKUWarnings"))
                {
                    return false;
                }

                // Both properties must be true before the native check runs; either one being
                // false short-circuits to false.
                if (!GetPropertyBoolean("Untrusted.Enabled"))
                {
                    return false;
                }

                EnsureDS();

                int is_office_retired;
                mLocalDS.IsOfficeRetired(out is_office_retired);
                return is_office_retired != 0;
            }
            catch (Exception e)
            {
                Log.Error("Exception while checking if Office is retired: " + e.Message);
                return false;
            }
        }

        public static bool IsAdobeRetired()
        {
            UpdateAppStates();
            return mLastAdobeRetired;
        }

        private static bool IsAdobeRetiredImpl()
        {
            try
            {
                if (!GetPropertyBoolean("UserInteraction.ShowAdobeRetiredSKUWarnings"))
                {
                    return false;
                }

                // Same two-property gate as the previous check, with its own warning property.
                if (!GetPropertyBoolean("Untrusted.Enabled"))
                {
                    return false;
                }

                EnsureDS();

                int is_adobe_retired;
                mLocalDS.IsAdobeRetired(out is_adobe_retired);
                return is_adobe_retired != 0;
            }
            catch (Exception e)
            {
                Log.Error("Exception while checking if Adobe is retired: " + e.Message);
                return false;
            }
        }

        public static byte[] ReadScrambledFile(string file_name)
        {
            EnsureDS();

            byte[] ret;
            // The bytes are returned as the service produced them; this class does not interpret
            // them.
            mLocalDS.ReadScrambledFile(file_name, out ret);
            return ret;
        }

        public static bool IsAXSecureBootRequired()
        {
            EnsureDS();

            int is_required;
            mLocalDS.GetIsAXSecureBootRequired(out is_required);
            return is_required != 0;
        }

        public static bool IsAXBIncompatible()
        {
            EnsureDS();

            int is_incompatible;
            mLocalDS.GetIsAXBIncompatible(out is_incompatible);
            return is_incompatible != 0;
        }

        public static bool IsAXEspWriteFailed()
        {
            EnsureDS();

            int is_failed;
            mLocalDS.GetIsAXEspWriteFailed(out is_failed);
            return is_failed != 0;
        }

        public static bool HasRequiredWebView2Runtime()
        {
            EnsureDS();

            int has_runtime;
            mLocalDS.HasRequiredWebView2Runtime(out has_runtime);
            return has_runtime != 0;
        }

        public static bool IsRetailDemoMode()
        {
            EnsureDS();

            int is_retail_demo_mode;
            mLocalDS.GetIsRetailDemoMode(out is_retail_demo_mode);
            return is_retail_demo_mode != 0;
        }

        public static bool IsToastNotificationAllowed()
        {
            EnsureDS();

            int is_toast_allowed;
            mLocalDS.GetIsToastNotificationAllowed(out is_toast_allowed);
            return is_toast_allowed != 0;
        }

        public static string SecureBrowserVersion()
        {
            EnsureDS();

            string version;
            mLocalDS.GetSecureBrowserVersion(out version);
            // No null-to-empty fallback is applied here, unlike GetPropertyString.
            return version;
        }
    }
}
