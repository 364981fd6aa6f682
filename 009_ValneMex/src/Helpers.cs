/*
 * Static helpers shared by the UI layer for Unix-time conversion, user-facing time, duration and
 * size strings, and bool mapping to int, Visibility or text. Other helpers handle hex colours and
 * brushes, argument checks, Explorer and reboot launching, the save dialog, and splitting
 * marked-up resource strings. Each method stands alone except for small chains: ParseUnixTime
 * returns DateTime.MinValue out of range, and DateTimeUserString shows that value as Unknown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace ValneMex
{
    public static class Helpers
    {
        public static readonly DateTime kUnixEpoch =
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds from the Unix epoch to DateTime.MaxValue. ParseUnixTime uses it as the upper
        /// bound before calling AddSeconds.
        /// </summary>
        static readonly double kMaxNETUnixSeconds =
            DateTime.MaxValue.Subtract(kUnixEpoch).TotalSeconds;

        // Convert from .NET DateTime to UNIX time
        public static int DateTimeToUnixDay(DateTime dateTime)
        {
            // TotalDays is truncated toward zero. The checked cast throws OverflowException if the
            // day count leaves the int range.
            return checked((int)(dateTime - kUnixEpoch).TotalDays);
        }

        public static long DateTimeToUnixTime(DateTime dateTime)
        {
            // Fractional seconds are truncated. Dates before 1970 give negative values.
            return checked((long)(dateTime - kUnixEpoch).TotalSeconds);
        }

        // Convert from UNIX time to .NET DateTime
        public static System.DateTime ParseUnixTime(long secondsSince1970)
        {
            // Range check the value.  If outside the range we cannot represent the result
            // thus return a "blank" DateTime.
            if (secondsSince1970 < 0 || secondsSince1970 > kMaxNETUnixSeconds) return System.DateTime.MinValue;
            // Negative input and input past kMaxNETUnixSeconds have already returned
            // DateTime.MinValue, so AddSeconds here stays in range.
            return kUnixEpoch.AddSeconds(secondsSince1970);
        }

        // Conversion routines for boolean values in structs
        private const int kUnmanagedTrue = 1;
        private const int kUnmanagedFalse = 0;

        public static bool BoolIntToBool(int p)
        {
            // Any positive int is true. Zero and negative values are false.
            return p > kUnmanagedFalse;
        }

        public static int BoolToIntBool(bool p)
        {
            return p ? kUnmanagedTrue : kUnmanagedFalse;
        }

        public static string DateTimeLogString(DateTime t)
        {
            // Converted to local time, with milliseconds and the UTC offset, using the invariant
            // culture so the text does not depend on the user's locale.
            return t.ToLocalTime().ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fffzzz", CultureInfo.InvariantCulture);
        }

        public static string DateTimeUserString(DateTime t)
        {
            // DateTime.MinValue is the blank value ParseUnixTime returns, so it is shown as
            // Unknown.
            if (t == DateTime.MinValue)
            {
                return Properties.Resources.Unknown;
            }

            // "g" is the general short date and time pattern of the current culture.
            return t.ToLocalTime().ToString("g");
        }

        /// <summary>
        /// Builds space-separated parts for days, hours, minutes and seconds, skipping zero parts
        /// and using the singular resource for 1. Worked example: 1 day, 0 hours, 0 minutes and 5
        /// seconds gives the one-day text plus the seconds text formatted with 5. Milliseconds are
        /// ignored, and a zero span gives an empty string.
        /// </summary>
        public static string TimeSpanUserString(TimeSpan t)
        {
            StringBuilder sb = new StringBuilder();

            if (t.Days > 0)
            {
                if (t.Days == 1)
                {
                    sb.AppendFormat(Properties.Resources.Time_Days_One);
                }
                else
                {
                    sb.AppendFormat(Properties.Resources.Time_Days_Fmt, t.Days);
                }
            }
            if (t.Hours > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                if (t.Hours == 1)
                {
                    sb.AppendFormat(Properties.Resources.Time_Hours_One);
                }
                else
                {
                    sb.AppendFormat(Properties.Resources.Time_Hours_Fmt, t.Hours);
                }
            }
            if (t.Minutes > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                if (t.Minutes == 1)
                {
                    sb.AppendFormat(Properties.Resources.Time_Minutes_One);
                }
                else
                {
                    sb.AppendFormat(Properties.Resources.Time_Minutes_Fmt, t.Minutes);
                }
            }
            if (t.Seconds > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                if (t.Seconds == 1)
                {
                    sb.AppendFormat(Properties.Resources.Time_Seconds_One);
                }
                else
                {
                    sb.AppendFormat(Properties.Resources.Time_Seconds_Fmt, t.Seconds);
                }
            }

            return sb.ToString();
        }

        public static string SizeBytesUserString(long bytes)
        {
            // Negative sizes give an empty string.
            if (bytes < 0)
            {
                return "";
            }

            string format;
            string value;

            CultureInfo culture = CultureInfo.InvariantCulture;

            // Worked example: 1536 gives "1536" in the bytes format, and 3000 gives 3000/1024 =
            // 2.9296, shown as "2.9" in the KB format.
            if (bytes < 2048)
            {
                format = Properties.Resources.Size_Bytes_Fmt;
                value = bytes.ToString();
            }
            else if (bytes < 2 * 512 * 1024)
            {
                format = Properties.Resources.Size_KB_Fmt;
                value = (bytes / 1024.0).ToString("F1", culture);
            }
            else if (bytes < 2 * 512 * 1048576)
            {
                format = Properties.Resources.Size_MB_Fmt;
                value = (bytes / 1048576.0).ToString("F2", culture);
            }
            else
            {
                format = Properties.Resources.Size_GB_Fmt;
                value = (bytes / 1073741824.0).ToString("F3", culture);
            }

            return string.Format(format, value);
        }

        public static Visibility BoolToVisiblity(this bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike BoolToVisiblity, false gives Hidden, which keeps the element's layout space.
        /// </summary>
        public static Visibility BoolToVisiblityHidden(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Hidden;
        }

        public static string BoolToYesNo(bool yes)
        {
            return yes ? (Properties.Resources.Response_Yes) : (Properties.Resources.Response_No);
        }

        public static string BoolIntToYesNo(int p)
        {
            return BoolIntToBool(p) ? (Properties.Resources.Response_Yes) : (Properties.Resources.Response_No);
        }

        public static ListSortDirection BoolToSortOrder(bool ascending)
        {
            return ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
        }

        /// <summary>
        /// Expects "#RRGGBB" and skips the first character. Worked example: "#FF8000" gives 255,
        /// 128, 0. A shorter string throws from Substring, and non-hex digits throw from
        /// Convert.ToByte.
        /// </summary>
        public static System.Windows.Media.Color ColorFromHexRGB(string hexRGB)
        {
            return System.Windows.Media.Color.FromRgb(
                Convert.ToByte(hexRGB.Substring(1, 2), 16),
                Convert.ToByte(hexRGB.Substring(3, 2), 16),
                Convert.ToByte(hexRGB.Substring(5, 2), 16));
        }

        public static System.Windows.Media.SolidColorBrush BrushFromHexRGB(string hexRGB)
        {
            return new System.Windows.Media.SolidColorBrush(ColorFromHexRGB(hexRGB));
        }

        public static System.Windows.Media.LinearGradientBrush BrushFromHexRGB(string hexRGB1, string hexRGB2, double angle)
        {
            return new System.Windows.Media.LinearGradientBrush(
                ColorFromHexRGB(hexRGB1), 
                ColorFromHexRGB(hexRGB2), 
                angle);
        }

        public static bool CheckedAndVisible(System.Windows.Controls.CheckBox c)
        {
            if (c.Visibility != Visibility.Visible)
            {
                return false;
            }

            // An indeterminate (null) IsChecked counts as not checked.
            if (c.IsChecked.HasValue)
            {
                if (c.IsChecked.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /* Convert a string containing a number to an enumeration. Where the value is invalid
           then the default value is returned.
       */
        public static T StringNumberToEnum<T>(string number, T defaultValue)
        {
            // Null, non-numeric text and numbers that are not a defined member of T all return
            // defaultValue. T must be an enum type for Enum.IsDefined.
            if (null == number)
            {
                return defaultValue;
            }

            int parsedNumber;
            if (!Int32.TryParse(number, out parsedNumber))
            {
                return defaultValue;
            }

            if (Enum.IsDefined(typeof(T), parsedNumber))
            {
                return (T)Enum.ToObject(typeof(T), parsedNumber);
            }

            return defaultValue;
        }

        public static void FreePtr(IntPtr ptr)
        {
            try
            {
                // Any exception is logged and swallowed, so the caller continues.
                Marshal.FreeCoTaskMem(ptr);
            }
            catch (Exception e)
            {
                Log.Error("Unexpected exception freeing COM memory: " + e);
            }
        }

        public static void ThrowIfNull(Object o, string p)
        {
            if (null == o)
            {
                throw new ArgumentNullException(p);
            }
        }

        public static void ThrowIfNullP(params Object[] checks)
        {
            for (int i = 0; i < checks.Length; i++)
            {
                if (null == checks[i])
                {
                    // The index of the first null entry goes into the exception's parameter name.
                    // Checking stops at that entry.
                    throw new ArgumentNullException("Parameter is null: " + i);
                }
            }
        }

        /// <summary>
        /// Give up the current processor quanta. Typically this is used in tight loops where
        /// there may be different priority threads (which we normally don't use) running.
        /// </summary>
        public static void TryYield()
        {
            try
            {
                // Sleeps for 100 ms and swallows any exception raised by the sleep.
                System.Threading.Thread.Sleep(100);
            }
            catch
            {
            }
        }

        public static void RebootMachine()
        {
            Log.Debug("Call shutdown.exe");
            // "-r -t 0" asks shutdown.exe to restart immediately with no delay.
            Process.Start("shutdown.exe", "-r -t 0");
        }

        public static void OpenFile(string filePath)
        {
            ValneMex.Utils.Call(filePath, "", true /* visible */, true);
        }

        public static void OpenFileLocation(string directory)
        {
            // %SystemRoot% is expanded so explorer.exe is launched from the Windows directory by
            // full path.
            String explorer = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "explorer.exe");

            // The directory is wrapped in quotes so a path with spaces reaches Explorer as one
            // argument.
            ValneMex.Utils.Call(explorer, "\"" + directory + "\"", false /* visible */, false);
        }

        public static void OpenFileLocationAndSelect(string filePath)
        {
            String explorer = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "explorer.exe");

            // "/select," opens the containing folder with the file highlighted. The path is quoted
            // for spaces.
            ValneMex.Utils.Call(explorer, "/select,\"" + filePath + "\"", false /* visible */, false);
        }

        public static string GetWinErrorMessage(int value)
        {
            // Win32Exception builds the system's message text for the given Win32 error code.
            return new Win32Exception(value).Message;
        }

        public static string ShowSaveFileDialog(Window window, string title, string defaultName, string filter)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = title;
            sfd.FileName = defaultName;
            sfd.Filter = filter;
            bool? result = sfd.ShowDialog(window);
            // ShowDialog returns null or false when the dialog is cancelled, and the method then
            // returns null.
            if (result ?? false)
            {
                return sfd.FileName;
            }
            return null;
        }

        /// <summary>
        /// Splits at the first "&lt;a&gt;" and the first "&lt;/a&gt;" after it. Worked example:
        /// "Click &lt;a&gt;here&lt;/a&gt; now" gives "Click ", "here" and " now". Null, empty, or a
        /// missing or misordered tag pair gives the input string followed by two empty strings.
        /// </summary>
        public static string[] SplitStringContainingHyperlink(string str)
        {

            const string openTag = "<a>";
            const string closeTag = "</a>";
            int start = str?.IndexOf(openTag) ?? -1;
            int end = str?.IndexOf(closeTag) ?? -1;
            if (!string.IsNullOrEmpty(str) && start >= 0 && end > start)
            {
                int linkStart = start + openTag.Length;
                string constantStr = str.Substring(0, start); 
                string strWithLink = str.Substring(linkStart, end - linkStart);
                string suffixString = str.Substring(end + closeTag.Length); 

                return new[]
                {
                    constantStr,
                    strWithLink,
                    suffixString
                };
            }
            else
            {
                return new[]
                {
                    str,
                    "",
                    ""
                };
            }
        }

        /// <summary>
        /// Turns each "&lt;br/&gt;" in a resource string into Environment.NewLine. Null and empty
        /// input are returned unchanged.
        /// </summary>
        public static string SplitStringLines(this string str)
        {
            const string lineBreakTag = "<br/>";

            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            
            str = str.Replace(lineBreakTag, Environment.NewLine);
            return str;
        }

    }
}
