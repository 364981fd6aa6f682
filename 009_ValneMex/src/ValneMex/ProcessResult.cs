namespace ValneMex
{
    /// <summary>
    /// Utility class for holding process run result and output
    /// </summary>
    public class ProcessResult
    {
        public int ExitCode { get; set; }
        public string[] Output { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessResult(int exitCode)
        {
            ExitCode = exitCode;
            // An empty array rather than null, so callers can enumerate Output without a null
            // check.
            Output = new string[] { };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessResult(int exitCode, string output)
        {
            ExitCode = exitCode;
            Output = new string[] { output };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessResult(int exitCode, string[] output)
        {
            ExitCode = exitCode;
            // Keeps the caller's array itself, so later changes to it show here, and a null
            // argument leaves Output null.
            Output = output;
        }
    }
}
