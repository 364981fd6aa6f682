// Stand-in for the browser's side of native messaging (what Chrome, Edge or Firefox do with the host that the
// native-messaging manifest names). Starts `mono WeldeLio.exe` (on Windows the exe itself), sends each JSON line of
// a session file (or of stdin) as one message: 4-byte little-endian length + the UTF-8 line. Prints each reply as
// one JSON line on stdout. At the end it closes the host's stdin, as the browser does when the extension
// disconnects, and waits for the host to exit. Blank lines and lines starting with '#' are skipped. After each
// message it waits until the host has been quiet for N ms (default 500), so replies follow their requests.
// The host's stderr (its log, with MONO_TRACE_LISTENER=Console.Error) passes through.
//   mono BrowserHost.exe [--quiet-ms N] <path to WeldeLio.exe> [session file]     exits with the host's exit code
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var quietMs = 500;
            var rest = new List<string>(args);
            if (rest.Count > 2 && rest[0] == "--quiet-ms")
            {
                quietMs = int.Parse(rest[1]);
                rest.RemoveRange(0, 2);
            }
            if (rest.Count < 1 || rest.Count > 2)
            {
                Console.Error.WriteLine("Usage: BrowserHost.exe [--quiet-ms N] <path to WeldeLio.exe> [session file]");
                return 2;
            }
            return Run(rest[0], rest.Count == 2 ? File.ReadLines(rest[1]) : ReadLines(Console.In), Console.WriteLine, quietMs);
        }

        private static IEnumerable<string> ReadLines(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }

        /// <summary>One session: the host's replies go to onReply, its log lines to onLog (else to this stderr).</summary>
        public static int Run(string hostExe, IEnumerable<string> lines, Action<string> onReply, int quietMs = 500,
            IDictionary<string, string> environment = null, Action<string> onLog = null)
        {
            var onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var start = new ProcessStartInfo(onWindows ? hostExe : "mono", onWindows ? "" : $"\"{hostExe}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = onLog != null
            };
            foreach (var variable in environment ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }

            using (var host = Process.Start(start))
            {
                var lastActivity = Stopwatch.StartNew();
                if (onLog != null)
                {
                    host.ErrorDataReceived += (sender, e) => { if (e.Data != null) onLog(e.Data); };
                    host.BeginErrorReadLine();
                }
                var reader = new Thread(() =>
                {
                    byte[] frame;
                    var output = host.StandardOutput.BaseStream;
                    while ((frame = ReadExactly(output, 4)) != null && (frame = ReadExactly(output, BitConverter.ToInt32(frame, 0))) != null)
                    {
                        lock (lastActivity)
                        {
                            onReply(Compact(Encoding.UTF8.GetString(frame)));
                            lastActivity.Restart();
                        }
                    }
                });
                reader.Start();

                var input = host.StandardInput.BaseStream;
                try
                {
                    foreach (var line in lines)
                    {
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                        {
                            continue;
                        }
                        var message = Encoding.UTF8.GetBytes(line);
                        input.Write(BitConverter.GetBytes(message.Length), 0, 4);
                        input.Write(message, 0, message.Length);
                        input.Flush();
                        lock (lastActivity)
                        {
                            lastActivity.Restart();
                        }
                        WaitUntilQuiet(host, lastActivity, quietMs);
                    }
                    input.Close();
                }
                catch (IOException)
                {
                    // The host has gone: nothing more to send.
                }
                reader.Join();
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        private static void WaitUntilQuiet(Process host, Stopwatch lastActivity, int quietMs)
        {
            while (!host.HasExited)
            {
                long idle;
                lock (lastActivity)
                {
                    idle = lastActivity.ElapsedMilliseconds;
                }
                if (idle >= quietMs)
                {
                    return;
                }
                Thread.Sleep((int)Math.Max(1, quietMs - idle));
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
            {
                if ((read = stream.Read(buffer, offset, count - offset)) == 0)
                {
                    return null;
                }
            }
            return buffer;
        }

        private static string Compact(string json)
        {
            try
            {
                return JToken.Parse(json).ToString(Formatting.None);
            }
            catch (JsonException)
            {
                return json;
            }
        }
    }
}
