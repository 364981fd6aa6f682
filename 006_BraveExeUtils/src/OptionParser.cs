/*
 * Returns the argument right after the first occurrence of optionName: for ["-a", "x"], "-a" gives
 * Some("x"), while a missing option or one that comes last gives None. The value is not checked,
 * so ["-a", "-b"] gives Some("-b").
 */
using System;
using System.Linq;

namespace Utils
{
    public class OptionParser
    {
        public static Optional<String> GetOption(String[] args, String optionName)
        {
            return args.SkipWhile(arg => arg != optionName)
                .Skip(1)
                .Select(option => Optional<String>.Some(option))
                .DefaultIfEmpty(Optional<String>.None()).First();
        }
    }
}
