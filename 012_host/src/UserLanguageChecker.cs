/*
 * Makes sure the user's Windows language list contains at least one language that the native
 * library reports as installed for "Windows". A check runs on a timer and also, through a WMI
 * registry watch, whenever the Languages value under the current user's International User Profile
 * key changes. Each check runs a PowerShell script that normalises the user's language tags
 * through the same native library and adds the first installed language when none match. A period
 * of zero or less turns both triggers off.
 */
using System;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace QuaraTec
{
    public class UserLanguageChecker : IDisposable
    {
        /// <summary>
        /// Returns 0 on success and fills both arrays. Only the installed list is passed on to the
        /// script.
        /// </summary>
        [DllImport("BrAppLanguage.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern
        int GetSupportedAppLanguages([MarshalAs(UnmanagedType.BStr)] string appName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] supportedLangs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] installedLangs);

        [DllImport("BrAppLanguage.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern
        int GetUserSid([MarshalAs(UnmanagedType.BStr)] out string userSid);

        /// <summary>
        /// Both triggers stay null when checks are turned off, and Dispose skips whichever is null.
        /// </summary>
        System.Threading.Timer mUserLanguageCheckTimer;
        ManagementEventWatcher mEventWatcher;

        public UserLanguageChecker()
        {
            int userLanguageCheckPeriod = ValneMex.CppLibs.GetPropertyInteger("vSentry.CheckUserLanguagesPeriod");
            if (userLanguageCheckPeriod > 0)
            {
                // The Timer takes milliseconds, and a due time of 0 runs the first check right
                // away.
                mUserLanguageCheckTimer = new System.Threading.Timer(UserLanguageCheckPeriodicCallback, null, 0, userLanguageCheckPeriod);

                try
                {
                    string userSid;
                    int result = GetUserSid(out userSid);
                    if (result == 0)
                    {
                        // In the C# source each pair of escaped backslashes becomes two
                        // backslashes, which a WQL string literal reads as one separator. The
                        // user's SID selects that user's hive under HKEY_USERS.
                        string queryString = $"SELECT * from RegistryValueChangeEvent WHERE Hive = 'HKEY_USERS' AND KeyPath = '{userSid}\\\\Control Panel\\\\International\\\\User Profile' AND ValueName = 'Languages'";
                        WqlEventQuery query = new WqlEventQuery(queryString);
                        mEventWatcher = new ManagementEventWatcher(query);
                        mEventWatcher.EventArrived += new EventArrivedEventHandler(UserLanguageCheckEventCallback);
                        mEventWatcher.Start();
                    }
                    else
                    {
                        ValneMex.Log.Error($"Failed to get the current user's SID: {result}");
                    }
                }
                catch (ManagementException err)
                {
                    ValneMex.Log.Warn($"An error occurred when trying to watch for user language changes: {err.Message}");
                }
            } else {
                ValneMex.Log.Debug("Disabling user language checks due to configuration");
            }
        }

        ~UserLanguageChecker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the watcher before disposing it, and nulls both fields, so a second call from
        /// Dispose or the finalizer does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (mEventWatcher != null)
            {
                mEventWatcher.Stop();
                mEventWatcher.Dispose();
                mEventWatcher = null;
            }
            if (mUserLanguageCheckTimer != null)
            {
                mUserLanguageCheckTimer.Dispose();
                mUserLanguageCheckTimer = null;
            }
        }

        public void UserLanguageCheckPeriodicCallback(object o)
        {
            this.UserLanguageCheckCallbackCore();
        }

        void UserLanguageCheckEventCallback(object o, EventArrivedEventArgs e)
        {
            this.UserLanguageCheckCallbackCore();
        }

        /// <summary>
        /// Runs on whichever thread fired it: the timer's pool thread or the WMI event thread.
        /// </summary>
        public void UserLanguageCheckCallbackCore()
        {
            ValneMex.Log.Debug("Checking if a Sure Click supported language is in the host user's language list");

            string[] supportedLangs, installedLangs;
            // A nonzero result skips the script and is logged.
            int result = GetSupportedAppLanguages("Windows", out supportedLangs, out installedLangs);
            if (result == 0) {
                using (PowerShell instance = PowerShell.Create())
                {
                    // The script declares the native normaliser through Add-Type and warns when no
                    // languages are installed. Otherwise it compares the installed list with the
                    // normalised user tags and, when nothing matches, appends the first installed
                    // language and writes the list back with Force.
                    instance.AddScript(@"
param([string[]]$installedSureClickLangs)
$dllImport = @'
    [DllImport(""BrAppLanguage.dll"", CharSet = CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public static extern string NormalizeLanguageName(
        [MarshalAs(UnmanagedType.BStr)] string languageName
    );
'@
add-type -MemberDefinition $dllImport -Namespace Br -Name AppLang

$VerbosePreference = 'Continue'
if (-not $installedSureClickLangs) {
    Write-Warning 'No languages supported by SureClick are installed'
} else {
    $userLanguageList = Get-WinUserLanguageList
    $userLanguageIds = $userLanguageList.ToArray() | Foreach-Object { [Br.AppLang]::NormalizeLanguageName($_.LanguageTag) }
    $langComparison = Compare-Object $installedSureClickLangs $userLanguageIds -ExcludeDifferent -IncludeEqual
    if (-not $langComparison) {
        $newLanguage = $installedSureClickLangs | Select-Object -first 1
        Write-Warning ""Adding $newLanguage to the user language list""
        $userLanguageList.Add($newLanguage)
        Set-WinUserLanguageList $userLanguageList -ErrorAction Continue -Force
    } else {
        Write-Verbose ""The user language list already contains supported language(s): $($langComparison.InputObject -join ', ')""
    }
}
                        ");
                    instance.AddParameter("installedSureClickLangs", installedLangs);
                    instance.Invoke();

                    // Only the first record of each stream is logged. Warnings include the
                    // no-languages and language-added messages.
                    if (instance.Streams.Error.Count > 0)
                    {
                        ValneMex.Log.Error(instance.Streams.Error[0].ToString());
                    }
                    if (instance.Streams.Warning.Count > 0)
                    {
                        ValneMex.Log.Warn(instance.Streams.Warning[0].ToString());
                    }
                    if (instance.Streams.Verbose.Count > 0)
                    {
                        ValneMex.Log.Debug(instance.Streams.Verbose[0].ToString());
                    }
                }
            }
            else
            {
                ValneMex.Log.Error("Failed to get the supported installed Sure Click languages for Windows: " + result);
            }
        }
    }
}
