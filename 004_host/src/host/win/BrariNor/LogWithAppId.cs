/*
 * Thin static wrappers that prefix each log message with an app id tag and forward it, together
 * with the caller's file, line and member, to the matching Log method. Every method formats
 * through the single private Format helper, so the prefix has the same shape at every level. The
 * caller-info parameters are filled in by the compiler at each call site. The forwarded location
 * is therefore that of the code calling these wrappers, not of this class.
 */
using System;

namespace BrariNor {

    using ValneMex;

    /// <summary>
    /// Wraps debugging/logging functions to automatically prefix appid. Ensure app-forwarded messages include an 'Appid' field.
    /// </summary>
    /// <remarks>
    /// Alternative for <see cref="DiagnosticsHelpers.Verbose(System.Nullable{uint}, string, string, int, string)"/> et al.
    /// Functions are kept identical so 'sed' can convert. <paramref name="appid"/> is nullable so it can be omitted without warning.
    /// <paramref name="file_path"/> &amp;Co. should stay defaulted for the logging libs to work properly.
    /// </remarks>
    internal class LogWithAppId {
        /// <summary>
        /// Each level method below follows this pattern: format the message, then pass the three
        /// caller-info values through unchanged. Passing any of them explicitly would replace the
        /// caller's location in the log.
        /// </summary>
        public static void Verbose(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Verbose(Format(appid, message), file_path, line_no, method_name);

        public static void Debug(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Debug(Format(appid, message), file_path, line_no, method_name);

        public static void Trace(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Trace(Format(appid, message), file_path, line_no, method_name);

        public static void Info(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Info(Format(appid, message), file_path, line_no, method_name);

        public static void Event(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Event(Format(appid, message), file_path, line_no, method_name);

        public static void Warn(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Warn(Format(appid, message), file_path, line_no, method_name);

        /// <summary>
        /// Error and Warn map one to one onto Log.Error and Log.Warn. The level is chosen by which
        /// wrapper is called, never by the message content.
        /// </summary>
        public static void Error(uint? appid, string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Error(Format(appid, message), file_path, line_no, method_name);

        /// <summary>
        /// Exception differs only in the extra e argument, which is forwarded untouched to
        /// Log.Exception after the formatted message. Because e is typed object, any value is
        /// accepted here, not just Exception instances.
        /// </summary>
        public static void Exception(uint? appid, string message, object e,
            [System.Runtime.CompilerServices.CallerFilePath] string file_path = "", [System.Runtime.CompilerServices.CallerLineNumber] int line_no = 0,
            [System.Runtime.CompilerServices.CallerMemberName] string method_name = "") => Log.Exception(Format(appid, message), e, file_path, line_no, method_name);

        /// <summary>
        /// Example: Format(12, "Docked") gives ":appid=12: Docked", while Format(null, "x") gives
        /// ":appid=4294967294: x". A missing id therefore stays distinguishable from appid 0.
        /// </summary>
        private static string Format(uint? appid, string message) => $":appid={appid ?? 4294967294u}: {message}"; // Note: 0 is valid
    }

}
