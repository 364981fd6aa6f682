/*
 * Adds a Replace overload that matches oldValue using a StringComparison and rebuilds the string
 * at each match.
 */
using System;
using System.Text;

namespace Utils
{
    public static class StringExtensions
    {
        /// <summary>Replace a substring with another, using the given comparison</summary>
        public static String Replace(this String thisString, String oldValue, String newValue, StringComparison comparisonType)
        {
            String resultString = thisString;
            // An empty oldValue would match everywhere and never advance, so the input is returned
            // unchanged.
            if (oldValue.Length == 0)
            {
                return resultString;
            }
            Int32 removeIdx = resultString.IndexOf(oldValue, comparisonType);
            while (removeIdx != -1)
            {
                StringBuilder newStringBuilder = new StringBuilder();
                newStringBuilder.Append(resultString.Substring(0, removeIdx));
                newStringBuilder.Append(newValue);
                newStringBuilder.Append(resultString.Substring(removeIdx + oldValue.Length));

                resultString = newStringBuilder.ToString();
                // The search resumes after the inserted text, so a newValue that contains oldValue
                // is not replaced again. Example: "aXbx" with "x" replaced by "yx", ignoring case,
                // gives "ayxbyx".
                removeIdx = resultString.IndexOf(oldValue, removeIdx + newValue.Length, comparisonType);
            }

            return resultString;
        }
    }
}
