/*
 * Runs an action and discards any exception it throws, so callers get no sign of failure.
 */
using System;

namespace Utils
{
    public class Funcs
    {

        public static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }

    }
}
