/*
 * Finds the executable path of the process that started this one. It reads the parent process ID
 * from the basic information block that NtQueryInformationProcess returns for the current process.
 * It then opens that ID with limited query rights and asks QueryFullProcessImageName for its path
 * in Win32 form. Each failure is written to standard error and yields an empty string, and the
 * opened handle is closed in the finally block on every path after a successful open.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// A class to query Windows's process management system.
/// </summary>
class Processes
{
    private enum ProcessInfoClass
    {
        BasicInformation
    }

    private enum ProcessRights
    {
        QueryLimitedInformation = 0x1000,
    }

    private enum ProcessNaming
    {
        Win32 = 0
    }

    /// <summary>
    /// Mirrors the native basic information block as six pointer-sized slots. Sequential layout
    /// keeps parent_pid in the sixth slot, and only parent_pid is read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ProcessBasicInformation
    {
        public IntPtr unused0;
        public IntPtr peb;
        public IntPtr unused1;
        public IntPtr unused2;
        public IntPtr pid;
        public IntPtr parent_pid;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(
        IntPtr handle,
        ProcessInfoClass type,
        ref ProcessBasicInformation info,
        int info_capacity,
        out int info_size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr OpenProcess
    (
        ProcessRights rights,
        bool inherit,
        int pid
    );

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool QueryFullProcessImageName(
        IntPtr handle,
        ProcessNaming naming,
        StringBuilder path,
        ref int path_capacity);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    /// <returns>path to parent process main .exe file or empty string for error</returns>
    public static string GetParentProcessPath()
    {
        var process = Process.GetCurrentProcess();
        var info = new ProcessBasicInformation();
        int infoSize = Marshal.SizeOf(info);
        int status = NtQueryInformationProcess(process.Handle, ProcessInfoClass.BasicInformation, ref info, infoSize, out _);
        if (status != 0)
        {
            Console.Error.WriteLine("NtQueryInformationProcess failed with status" + status.ToString());
            return "";
        }
        int ppid = info.parent_pid.ToInt32();
        IntPtr handle = OpenProcess(ProcessRights.QueryLimitedInformation, false, ppid);
        if (handle == IntPtr.Zero)
        {
            Console.Error.WriteLine("Opening process ID " + ppid.ToString() + " failed, error " + Marshal.GetLastWin32Error().ToString());
            return "";
        }
        try
        {
            // limit goes in as the buffer capacity in characters and comes back as the number of
            // characters written. That is why the result is cut to limit instead of taking the
            // whole builder.
            var limit = 2048;
            var name = new StringBuilder(limit);
            if (!QueryFullProcessImageName(handle, ProcessNaming.Win32, name, ref limit))
            {
                Console.Error.WriteLine("Reading name of process ID " + ppid.ToString() + " failed, error " + Marshal.GetLastWin32Error().ToString());
                return "";
            }
            return name.ToString(0, limit);
        }
        finally
        {
            CloseHandle(handle);
        }
    }
}
