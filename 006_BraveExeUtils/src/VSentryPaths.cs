/*
 * Locates the installed service's directories through the 64-bit HKLM registry view. The installed
 * version is read from the service's CurrentVersion key, falling back to RunningVersion, and it
 * selects a versioned State key whose UnversionedInstallDir value gives the install root. The
 * servers directory, its subdirectory and the executable path are derived from that root, and the
 * lookups throw when a key, a value or the executable is missing. SetupDllSearchPath points the
 * process DLL search directory at that subdirectory and ignores every failure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Utils
{
    public class VSentryPaths
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDllDirectory(string path);

        private static String GetVSentryVersion(RegistryKey hklm)
        {
            // The first of the two keys that exists wins, even if its Version value is missing or
            // is not a string, in which case null is returned.
            using (var stateKey = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\BrService\\CurrentVersion"))
            {
                if (stateKey != null)
                {
                    return stateKey.GetValue("Version") as String;
                }
            }
            using (var stateKey = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\BrService\\RunningVersion"))
            {
                if (stateKey != null)
                {
                    return stateKey.GetValue("Version") as String;
                }
            }
            throw new Exception("Failed to get vSentry version registry value");
        }

        public static String GetServersDirPath()
        {
            // Registry64 is used so that a 32-bit process reads the same keys as a 64-bit one.
            var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var version = GetVSentryVersion(hklm);
            var stateKeyName = $"SOFTWARE\\Bralara\\vSentry\\{version}\\State";
            using (var stateKey = hklm.OpenSubKey(stateKeyName))
            {
                if (stateKey == null)
                {
                    throw new Exception($"Failed to get versioned vSentry state registry key: " + stateKeyName);
                }
                var unversionedInstallDir = stateKey.GetValue("UnversionedInstallDir") as String;
                if (unversionedInstallDir == null)
                {
                    throw new Exception("Failed to get vSentry unversioned install dir registry value");
                }
                // Example: an UnversionedInstallDir of C:\P gives C:\P\servers.
                return Path.Combine(unversionedInstallDir, "servers");
            }
        }

        public static String GetWeldeLioDirPath()
        {
            return Path.Combine(GetServersDirPath(), "WeldeLio");
        }

        public static String GetWeldeLioPath()
        {
            var weldeLioPath = Path.Combine(GetWeldeLioDirPath(), "WeldeLio.exe");
            if (!File.Exists(weldeLioPath))
            {
                throw new Exception("Non-existant path to WeldeLio.exe");
            }
            return weldeLioPath;
        }

        public static void SetupDllSearchPath()
        {
            // Registry errors and a false return from SetDllDirectory are both ignored, so the
            // search path may stay unchanged without any log entry.
            Funcs.Try(() => SetDllDirectory(GetWeldeLioDirPath()));
        }
    }
}
