/*
 * Quotes a value for a command line by backslash-escaping each double quote and doubling any
 * trailing backslashes, so they do not escape the closing quote.
 */
using System;

namespace Utils
{
    /// <summary>String utilities without extension methods</summary>
    public class StringUtils
    {
        private static String EscapeCharacter(String value, String character)
        {
            String backslash = @"\";
            return value.Replace(character, $"{backslash}{character}");
        }

        public static String QuoteString(String value)
        {
            String quote = "\"";
            String escaped = EscapeCharacter(value, quote);
            // Example: a"b\ has one trailing backslash, so it becomes "a\"b\\".
            int trailing = escaped.Length - escaped.TrimEnd('\\').Length;
            return $"{quote}{escaped}{new String('\\', trailing)}{quote}";
        }
    }
}
