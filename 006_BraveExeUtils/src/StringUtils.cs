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
            return $"{quote}{EscapeCharacter(value, quote)}{quote}";
        }
    }
}
