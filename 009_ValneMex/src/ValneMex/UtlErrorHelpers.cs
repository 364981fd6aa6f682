namespace ValneMex
{
    /// <summary>
    /// Utility class for error string and error code conversions
    /// </summary>
    internal class UtlErrorHelpers
    {
        /// <summary>
        /// Get the string version(including error number) of a specified error code
        /// </summary>
        public static string GetDescAndNumber(int num)
        {
            // For 5 this gives "<text> (code 5)". Negative codes get the invalid-code text.
            return string.Format("{0} (code {1})", FromNumber(num), num);
        }

        /// <summary>
        /// Get the string version of a specified error code for display
        /// </summary>
        public static string GetUserDescription(int num)
        {
            // Negative values would wrap in the uint cast (-1 becomes 4294967295), so they are
            // returned as plain numbers before any lookup.
            if (num < 0)
            {
                return num.ToString();
            }

            // Only the public table is used here. Codes found only in ErrorDescriptions fall back
            // to the bare number.
            if (UtlErrorDescriptions.PublicErrorDescriptions.ContainsKey((uint)num))
            {
                return UtlErrorDescriptions.PublicErrorDescriptions[(uint)num];
            }

            return num.ToString();
        }

        private static string FromNumber(int num)
        {
            string stringForNum = null;

            if (num < 0)
            {
                return Properties.Resources.ErrorCode_Invalid;
            }

            // The public table is checked first, so a code in both tables uses its public text.
            if (UtlErrorDescriptions.PublicErrorDescriptions.ContainsKey((uint)num))
            {
                stringForNum = UtlErrorDescriptions.PublicErrorDescriptions[(uint)num];
            }
            else if (UtlErrorDescriptions.ErrorDescriptions.ContainsKey((uint)num))
            {
                stringForNum = UtlErrorDescriptions.ErrorDescriptions[(uint)num];
            }
            else
            {
                stringForNum = Properties.Resources.ErrorCode_Unknown;
            }

            return stringForNum;
        }
    }
}
