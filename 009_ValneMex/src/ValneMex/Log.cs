using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace ValneMex
{
    /// <summary>
    /// The log of the desktop programs: one line per message, written through System.Diagnostics.Trace
    /// (the debugger output, and the program's log file once Initialise() has run).
    /// </summary>
    public static class Log
    {
        public enum Level
        {
            kNone,
            kNormal
        }

        private static readonly object mLock = new object();
        private static bool mInitialised = false;

        // Adds the log file %LOCALAPPDATA%\Bralara\vSentry\Logs\<program>.log to the trace listeners.
        public static void Initialise()
        {
            lock (mLock)
            {
                if (mInitialised)
                {
                    return;
                }
                mInitialised = true;
                try
                {
                    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), InternalStrings.LogPath);
                    Directory.CreateDirectory(dir);
                    string name = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                    System.Diagnostics.Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(dir, name + ".log")));
                    System.Diagnostics.Trace.AutoFlush = true;
                }
                catch (Exception e)
                {
                    Write("ERROR", "Could not open the log file: " + e.Message, "", 0, "Initialise");
                }
            }
        }

        public static void Verbose(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("VERBOSE", msg, file, line, method);
        public static void Debug(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("DEBUG", msg, file, line, method);
        public static void Trace(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("TRACE", msg, file, line, method);
        public static void Info(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("INFO", msg, file, line, method);
        public static void Event(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("EVENT", msg, file, line, method);
        public static void Warn(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("WARN", msg, file, line, method);
        public static void Error(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "") => Write("ERROR", msg, file, line, method);

        public static void Exception(string msg, object e, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
            => Write("ERROR", msg + ": " + e, file, line, method);

        // Logs at the normal level, or not at all for kNone.
        public static void Severity(Level level, string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
        {
            if (level != Level.kNone)
            {
                Write("INFO", msg, file, line, method);
            }
        }

        private static void Write(string level, string msg, string file, int line, string method)
        {
            string text = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}({4}) {5}: {6}", DateTime.Now,
                System.Threading.Thread.CurrentThread.ManagedThreadId, level, Path.GetFileName(file), line, method, msg);
            lock (mLock)
            {
                System.Diagnostics.Trace.WriteLine(text);
            }
        }
    }
}
