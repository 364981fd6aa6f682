/*
 * Declares a logging contract with settable app, browser and redaction settings, sink
 * registration, and log calls for messages, warnings, errors and exceptions.
 */
namespace Utils
{
    public interface IBrLogger
    {
        string AppId { get; set; }

        string Browser { get; set; }

        bool RemoveSensitiveInformation { get; set; }
        void AddSink(IBrLogSink sink);

        /// <summary>
        /// Callers may omit file, line and function, which then default to empty strings and zero.
        /// </summary>
        void LogError(string message, string file = "", int line = 0, string function = "");

        void LogWarning(string message, string file = "", int line = 0, string function = "");

        void LogError(string message, System.Exception error, string file = "", int line = 0, string function = "");

        void LogException(System.Exception error, string file = "", int line = 0, string function = "");

        void Log(string message, string file = "", int line = 0, string function = "");
    }
}
