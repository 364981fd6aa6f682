/*
 * Writes each message to the System.Diagnostics.Trace listeners, prefixed with the app id when
 * that is non-empty; severity, file, line and function are not used.
 */
using System;
using System.Diagnostics;

namespace Utils
{
    internal class TraceLogSink : IBrLogSink
    {
        public void LogToSink(
            BrApiLogSeverity severity, String appId, String file,
            Int32 line, String function, String message)
        {
            if (appId.Length > 0)
            {
                message = $"{appId}: {message}";
            }
            Trace.WriteLine(message);
        }
    }
}
