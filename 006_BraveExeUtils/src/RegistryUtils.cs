using System;
using Microsoft.Win32;

namespace Utils
{
    public class RegistryUtils
    {
        // Runs action on the base key of hive in the 64-bit and the 32-bit registry view.
        public static void ForAllRegistryViews(RegistryHive hive, Action<RegistryKey> action)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    action(baseKey);
                }
            }
        }
    }
}
