using System;
using Microsoft.Win32;

namespace Utils
{
    internal class VSentryConfig
    {
        public static String ReadStrConfig(String name)
        {
            /* The settings live in the 64-bit registry view, also for a 32-bit process */
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var vsentryKey = hklm.OpenSubKey("SOFTWARE\\Bralara\\vSentry\\Settings"))
            {
                // A value present but not a string gives null.
                return vsentryKey.GetValue(name) as String;
            }
        }

        public static String ReadExpandStrConfig(String name)
        {
            // Unknown %NAME% references stay as written.
            return Environment.ExpandEnvironmentVariables(ReadStrConfig(name));
        }
    }
}
