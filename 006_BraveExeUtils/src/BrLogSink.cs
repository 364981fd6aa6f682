/*
 * Chooses and implements a log sink: Create tries to initialize the native logging API with the
 * app id. It returns a BrLogSink that forwards each message to that API, or a DummyBrLogSink that
 * discards messages when initialization returns nonzero or throws, for example when the native
 * library cannot be loaded.
 */
using System;

namespace Utils
{
    internal class DummyBrLogSink : IBrLogSink
    {
        public void LogToSink(
            BrApiLogSeverity severity, String appId, String file,
            Int32 line, String function, String message)
        {
        }
    }

    internal class BrLogSink : IBrLogSink
    {
        public static IBrLogSink Create(String appId)
        {
            try
            {
                if (LogUtilsNative.BrApiInit(LogUtilsNative.BR_API_VERSION_2_00, appId, 0) == 0)
                {
                    return new BrLogSink();
                }
                else
                {
                    return new DummyBrLogSink();
                }
            }
            catch (Exception)
            {
                return new DummyBrLogSink();
            }
        }

        private BrLogSink()
        {
        }

        public void LogToSink(
            BrApiLogSeverity severity, String appId, String file,
            Int32 line, String function, String message)
        {
            // appId is not passed on here, because the native side received it once in Create.
            LogUtilsNative.BrApiLogMessage((Int32)severity, file, line, function, message);
        }
    }
}
