/*
 * Process-level helpers. One removes the current directory from the DLL search order through
 * SetDllDirectory; the other runs an executable with quoted arguments, waits for it and logs the
 * outcome through LogUtils.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Utils
{
    public class ProcessUtils
    {
        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error report why the call failed.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern Boolean SetDllDirectory(String lpPathName);

        public static void RemoveCurrentDirFromDllSearchOrder()
        {
            Boolean success;
            try
            {
                // The empty string is what asks Windows to drop the current directory. A later
                // SetDllDirectory call in this process, such as VSentryPaths.SetupDllSearchPath,
                // replaces this setting.
                success = SetDllDirectory("");
            }
            catch (Exception error) when (error is EntryPointNotFoundException || error is DllNotFoundException)
            {
                return; // Not on Windows: there is no DLL search order to change.
            }
            if (!success)
            {
                Int32 errorCode = Marshal.GetLastWin32Error();
                LogUtils.LogError($"Unable to remove the current directory from the " +
                    $"default DLL search order: {errorCode}");
            }
        }

        /// <summary>
        /// Returns true only when the child exits with code 0. Each argument is quoted and the
        /// results are joined with spaces, so ["a b", "c"] becomes "a b" "c". UseShellExecute =
        /// false starts the file directly, without shell associations. The wait has no timeout, and
        /// a start failure is logged and returns false.
        /// </summary>
        public static Boolean RunProcess(String processPath, String[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = processPath;
            String argumentSeparator = " ";
            String[] quotedArguments = arguments.Select(StringUtils.QuoteString).ToArray();
            startInfo.Arguments = String.Join(argumentSeparator, quotedArguments);
            startInfo.UseShellExecute = false;
            try
            {
                Process process = Process.Start(startInfo);
                process.WaitForExit();
                Int32 expectedExitCode = (Int32)ExitCode.Success;
                LogUtils.Log(
                    $"Ran process: {startInfo.FileName} with arguments: {startInfo.Arguments}");
                return process.ExitCode == expectedExitCode;
            }
            catch (Exception error)
            {
                LogUtils.LogError(
                    $"Failed to run process: {startInfo.FileName} with arguments: {startInfo.Arguments}",
                    error);
                return false;
            }
        }
    }
}
