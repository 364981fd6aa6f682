/*
 * Log severities; BrLogSink passes their Int32 values to the native API, so the numbers themselves
 * matter.
 */
namespace Utils
{
    public enum BrApiLogSeverity
    {
        VVerbose = -2,
        Verbose = -1,
        Debug = 0,
        Trace,
        Info,
        Event,
        Perf,
        Warning,
        Error,
        Assert,
        Fatal,
        MFatal
    }
}
