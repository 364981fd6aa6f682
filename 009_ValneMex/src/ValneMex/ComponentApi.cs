/*
 * Reads agent state and per-feature policy results from string values under one fixed subtree of
 * HKEY_LOCAL_MACHINE. ReadRegistryString is the only registry access; StateProperties and
 * FeatureStatus call it and turn the text into numbers, flags, dates or a parsed JSON object. A
 * missing key or value, or denied access, yields an empty string, and text that fails to parse
 * yields zero or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ValneMex
{
    public class ComponentApi
    {
        /// <summary>
        /// A new object on every get; its properties read the registry on each access, so values
        /// are never cached.
        /// </summary>
        public static StateProperties AgentState
        {
            get
            {
                return new StateProperties();
            }
        }

        /// <summary>
        /// FeatureStatus reads the registry in its constructor, so each get re-reads the current
        /// policy result.
        /// </summary>
        public static FeatureStatus PolicyStatus
        {
            get
            {
                return new FeatureStatus("Agent", "Policy");
            }
        }

        public static string GroupName
        {
            get
            {
                return ReadRegistryString(@"Components\Agent\FeatureResponse", "Group");
            }
        }

        // Privileged Registry Helper for reading from config state.
        public static string ReadRegistryString(string subkey, string name)
        {
            // The subkey is appended to a fixed base path, so "State" reads from the State key
            // under it.
            string key = @"SOFTWARE\IXVEVO\Security Update Service\" + subkey;
            string res = null;
            try
            {
                // Opened read-only; a missing key returns null and leaves the result empty.
                using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(key, false))
                {
                    if (hKey != null)
                    {
                        // A value stored as anything other than a string becomes null here, so
                        // callers see an empty string.
                        res = hKey.GetValue(name) as string;
                    }
                }
            } catch (System.Security.SecurityException)
            {
            } catch (System.UnauthorizedAccessException)
            {
            }
            return res ?? "";
        }
    }

    public class StateProperties
    {
        protected string Read(string name)
        {
            return ComponentApi.ReadRegistryString("State", name);
        }

        public string LastServerUrl
        {
            get
            {
                return Read("BMS.LastServerUrl");
            }
        }

        public string OEMFingerprint
        {
            get
            {
                return Read("BMS.OEMFingerprint");
            }
        }

        public string RegistrationCode
        {
            get
            {
                return Read("Installer.RegistrationCode");
            }
        }

        public BMSConnectivityStatus ConnectionStatus
        {
            get
            {
                int s = 0;
                // When parsing fails, TryParse sets s to 0, so empty or non-numeric text yields
                // status value 0.
                int.TryParse(Read("BMS.ConnectionStatus"), out s);
                return (BMSConnectivityStatus)s;
            }
        }

        public DateTime ExpectNextStatusAt
        {
            get
            {
                long u = 0;
                long.TryParse(Read("BMS.ExpectNextStatusAt"), out u);
                // The stored number is added as milliseconds to Helpers.kUnixEpoch.
                DateTime target = Helpers.kUnixEpoch.AddMilliseconds(u);
                DateTime now = DateTime.UtcNow;
                // Clamped to now, so a past or missing value returns the current UTC time.
                return target > now ? target : now;
            }
        }
    }

    public class FeatureStatus
    {
        public enum StatusType
        {
            Unknown = 0,
            Success = 1,
            FetchFailed = 2,
            ApplyFailed = 3,
        }

        public StatusType Status;
        public string Url;
        public string Name;
        public DateTime? CheckedAt;
        public DateTime? ChangedAt;

        public string Response;

        public FeatureStatus(string component, string id)
        {
            string resp = ValneMex.ComponentApi.ReadRegistryString(@"Components\" + component + @"\FeatureResponse", id);
            string status = ValneMex.ComponentApi.ReadRegistryString(@"Components\" + component + @"\FeatureStatus", id);

            Dictionary<string, object> json = null;
            if (status != null)
            {
                try
                {
                    // If the top-level JSON is not an object the cast yields null and every field
                    // below gets its default; only FormatException is caught.
                    json = new JsonParser(status).Parse() as Dictionary<string, object>;
                }
                catch (FormatException) { } //Ignore malformed status.
            }

            Response = resp ?? "";
            // A missing or non-numeric status reads as 0, which is Unknown.
            Status = (StatusType)ItemToLong(json, "status");

            Url = ItemToString(json, "url");
            Name = ItemToString(json, "name");
            CheckedAt = ItemToMaybeDateTime(json, "checked_at");
            ChangedAt = ItemToMaybeDateTime(json, "changed_at");
        }

        protected static string ItemToString(Dictionary<string, object> json, string prop)
        {
            object result = null;
            if (json != null) json.TryGetValue(prop, out result);
            return (result as string) ?? "";
        }

        protected static long ItemToLong(Dictionary<string, object> json, string prop)
        {
            object n = null;
            if (json != null) json.TryGetValue(prop, out n);
            if(n is double)
            {
                // JSON numbers may arrive as double or long; a double is truncated toward zero, so
                // 1.9 gives 1, and a value outside the long range throws OverflowException.
                return checked((long)(n as double?).Value);
            }

            if(n is long)
            {
                return (n as long?).Value;
            }

            //Not a number. Return 0.
            return 0;
        }

        protected static DateTime? ItemToMaybeDateTime(Dictionary<string, object> json, string prop)
        {
            long t = ItemToLong(json, prop);
            // Zero counts as absent, so a timestamp exactly at the epoch also returns null.
            if (t == 0) return null;

            return Helpers.kUnixEpoch.AddMilliseconds(t);
        }
    }
}
