/*
 * Routes log messages from a process-wide logger to registered sinks. LogUtils.Initialize sets the
 * app id on the shared BrLogger and adds the native sink (or its discarding fallback) plus a Trace
 * sink. The static helpers and the LogError, LogWarning and LogException variants all end in
 * BrLogger.Log. Under the logger's lock, that method fills in an empty file name with the app id,
 * optionally shortens URLs, prefixes the browser name and hands the result to every sink in the
 * order they were added. MsgBoxLogUtils instead shows errors in a modal dialog and does not touch
 * the sinks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Utils
{
    public interface IBrLogSink
    {
        void LogToSink(
            BrApiLogSeverity severity, String appId, String file,
            Int32 line, String function, String message);
    }

    /// <summary>
    /// The Browser, AppId and AddSink accessors and Log all lock on this. Because Log holds that
    /// lock while calling the sinks, messages from different threads reach the sinks one at a time
    /// and in the same order for every sink.
    /// </summary>
    public class BrLogger : IBrLogger
    {
        private readonly ICollection<IBrLogSink> sinks = new List<IBrLogSink>();

        /// <summary>
        /// This is null until it is set; Log substitutes it for an empty file name and passes it to
        /// every sink.
        /// </summary>
        private String appId;

        private String browser = "";

        /// <summary>
        /// Characters that may directly precede a URL (space, double quote, tab) and characters
        /// that end one (space, double quote, CR, LF); they bound each URL found around a "://"
        /// separator.
        /// </summary>
        private static readonly Char[] PreURLChars = { ' ', '\"', '\t' };
        private static readonly Char[] PostURLChars = { ' ', '\"', '\r', '\n' };
        private static readonly String SchemeHostSep = "://";

        public String Browser
        {
            get
            {
                lock (this)
                {
                    return this.browser;
                }
            }
            set
            {
                lock (this)
                {
                    this.browser = value;
                }
            }
        }

        public String AppId
        {
            get
            {
                lock (this)
                {
                    return this.appId;
                }
            }
            set
            {
                lock (this)
                {
                    this.appId = value;
                }
            }
        }

        public Boolean RemoveSensitiveInformation { get; set; }

        public void AddSink(IBrLogSink sink)
        {
            lock (this)
            {
                sinks.Add(sink);
            }
        }

        /// <summary>
        /// Example: browser "B" and message "m" give "B: m"; an empty browser returns the message
        /// unchanged.
        /// </summary>
        private static String FormatMessage(String message, String browser)
        {
            if (browser.Length == 0)
            {
                return message;
            }
            return $"{browser}: {message}";
        }

        private static String CensorURLsInLogMessage(String message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            try
            {
                var censoredMessage = $"";
                var messagelen = message.Length;
                var messageCharStart = 0;

                while (messageCharStart < messagelen)
                {
                    // Each loop starts at messageCharStart, which the previous iteration left past
                    // its separator, so the scan always advances and terminates.
                    var schemeHostSepIdx = message.IndexOf(SchemeHostSep, messageCharStart);
                    if (schemeHostSepIdx == -1)
                    {
                        break; // No more URLs found
                    }

                    // The backward search is limited to the text since the last URL, so a quote
                    // before an earlier URL cannot be taken as this URL's start; with no match,
                    // the URL starts at messageCharStart.
                    var lastPreURLCharIndex = message.LastIndexOfAny(PreURLChars, schemeHostSepIdx - 1,
                        schemeHostSepIdx - messageCharStart);
                    var urlStartIndex = lastPreURLCharIndex == -1 ? messageCharStart : lastPreURLCharIndex + 1;
                    var searchStartIndex = schemeHostSepIdx + SchemeHostSep.Length;
                    var urlCharEnd = message.IndexOfAny(PostURLChars, searchStartIndex);
                    // Some skipped logs embed URLS into the log line in JSON, so adjust the end of
                    // the URL to exclude a possibly JSON closing comma.
                    if (urlCharEnd == -1)
                    {
                        urlCharEnd = messagelen;
                    }

                    var possibleClosingCommaIndex = message.LastIndexOf(',', urlCharEnd - 1, urlCharEnd - searchStartIndex);
                    if (possibleClosingCommaIndex != -1 && possibleClosingCommaIndex == urlCharEnd - 1)
                    {
                        urlCharEnd = possibleClosingCommaIndex;
                    }

                    if (urlStartIndex > messageCharStart)
                    {
                        // Add the portion of the message since the last URL
                        censoredMessage += message.Substring(messageCharStart, urlStartIndex - messageCharStart);
                    }

                    var url = message.Substring(urlStartIndex, urlCharEnd - urlStartIndex);

                    try
                    {
                        var uri = new Uri(url, UriKind.Absolute);
                        var urlResult = uri.Scheme + SchemeHostSep + uri.Host;
                        if (uri.PathAndQuery.Length > 1)
                        {
                            urlResult += "/...";
                        }

                        censoredMessage += urlResult;
                    }
                    catch (UriFormatException)
                    {
                        // Include the (possibly) malformed URL
                        censoredMessage += url;
                    }

                    // Start the next search after this full URL
                    messageCharStart = urlCharEnd;
                }

                // Add the portion of the message after the last URL.
                if (messageCharStart < messagelen)
                {
                    censoredMessage += message.Substring(messageCharStart, messagelen - messageCharStart);
                }

                return censoredMessage;
            }
            catch
            {
                // Any other failure, such as an out-of-range index, returns the original message
                // uncensored instead of losing it.
                return message;
            }
        }

        /// <summary>
        /// Censoring happens before the browser prefix is added, so the prefix itself is never
        /// altered. Each sink call is wrapped in Funcs.Try, so one throwing sink neither stops the
        /// others nor reaches the caller.
        /// </summary>
        public void Log(BrApiLogSeverity severity, String file, Int32 line, String function, String message)
        {
            lock (this)
            {
                // An empty file name is replaced with the app id; the sink still also receives the
                // app id as a separate argument.
                if (file.Length == 0)
                {
                    file = this.appId;
                }
                if (this.RemoveSensitiveInformation)
                {
                    message = CensorURLsInLogMessage(message);
                }
                message = FormatMessage(message, this.browser);
                foreach (var sink in sinks)
                {
                    Funcs.Try(() => sink.LogToSink(severity, this.appId, file, line, function, message));
                }
            }
        }

        public void LogError(String message,
           String file = "",
           Int32 line = 0,
           String function = "")
        {
            // Example: "disk full" is logged at Error severity as "Error: disk full"; file
            // defaults to empty, so Log substitutes the app id for it.
            String newMessage = $"Error: {message}";
            Log(BrApiLogSeverity.Error, file, line, function, newMessage);
        }

        public void LogWarning(String message,
            String file = "",
            Int32 line = 0,
            String function = "")
        {
            String newMessage = $"Warning: {message}";
            Log(BrApiLogSeverity.Warning, file, line, function, newMessage);
        }

        public void LogError(String message,
           Exception error,
           String file = "",
           Int32 line = 0,
           String function = "")
        {
            // The exception is interpolated through its ToString, which includes its type, message
            // and stack trace.
            String newMessage = $"Error: {message}: {error}";
            Log(BrApiLogSeverity.Error, file, line, function, newMessage);
        }

        public void LogException(Exception error,
           String file = "",
           Int32 line = 0,
           String function = "")
        {
            String newMessage = $"Error: {error}";
            Log(BrApiLogSeverity.Error, file, line, function, newMessage);
        }

        public void Log(String message,
           String file = "",
           Int32 line = 0,
            String function = "")
        {
            Log(BrApiLogSeverity.Info, file, line, function, message);
        }
    }

    public interface IBrLogger
    {
        String Browser { get; set; }

        String AppId { get; set; }

        Boolean RemoveSensitiveInformation { get; set; }

        void AddSink(IBrLogSink sink);

        void Log(
           BrApiLogSeverity severity,
           String file,
           Int32 line,
           String function,
           String message);

        void LogError(
           String message,
           String file = "",
           Int32 line = 0,
           String function = "");

        void LogWarning(
            String message,
           String file = "",
           Int32 line = 0,
           String function = "");

        void LogError(
           String message,
           Exception error,
           String file = "",
           Int32 line = 0,
           String function = "");

        void LogException(
           Exception error,
           String file = "",
           Int32 line = 0,
           String function = "");

        void Log(
           String message,
           String file = "",
           Int32 line = 0,
            String function = "");
    }

    /// <summary>
    /// Static front end over one shared logger. Callers should run Initialize before logging,
    /// because until then no sinks are registered and messages go nowhere.
    /// </summary>
    public class LogUtils
    {
        /// <summary>
        /// This field is public and writable, so it can be replaced with another IBrLogger; every
        /// static helper uses whatever instance it holds at call time.
        /// </summary>
        public static IBrLogger Logger = new BrLogger();
        public const String LOG_TAG = "QuaraDex";

        /// <summary>
        /// AppId is set before the sinks are added, so the first message already carries it. Native
        /// sink creation is also wrapped in Funcs.Try, and the Trace sink is added regardless. Each
        /// call adds two more sinks, so initializing twice delivers every message twice to each
        /// kind of sink.
        /// </summary>
        public static void Initialize(String appId)
        {
            Logger.AppId = appId;
            Funcs.Try(() => Logger.AddSink(BrLogSink.Create(appId)));
            Logger.AddSink(new TraceLogSink());
        }

        public static void LogError(String message, String file = "", Int32 line = 0, String function = "")
        {
            Logger.LogError(message, file, line, function);
        }

        public static void LogWarning(String message, String file = "", Int32 line = 0, String function = "")
        {
            Logger.LogWarning(message, file, line, function);
        }

        public static void LogError(String message, Exception error, String file = "", Int32 line = 0, String function = "")
        {
            Logger.LogError(message, error, file, line, function);
        }

        public static void LogException(Exception error, String file = "", Int32 line = 0, String function = "")
        {
            Logger.LogException(error, file, line, function);
        }

        public static void Log(String message, String file = "", Int32 line = 0, String function = "")
        {
            Logger.Log(message, file, line, function);
        }
    }

    public class MsgBoxLogUtils
    {
        /// <summary>
        /// Blocks the calling thread until the user dismisses the dialog; nothing is written to the
        /// log sinks.
        /// </summary>
        public static void LogError(String msg, String title)
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void LogException(Exception error, String title)
        {
            LogError($"Error: {error.Message}\n{error.StackTrace}", title);
        }
    }
}
