/*
 * Handles launch-browser requests that arrive through the message router. It checks the URL, opens
 * it in the secure browser by one of two routes, and writes a response that says whether it
 * launched. Unknown or Edge browsers go through the host channel, after a helper executable gives
 * the host process in this session permission to take the foreground; other browsers go through
 * the per-user device service. On an invalid URL, or on a COMException from either route, it also
 * sets an error flag in config and writes an error message before the response.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Diagnostics = System.Diagnostics;
using Utils;

namespace WeldeLio
{
    public class BrowserLauncher : MessageHandler
    {
        private IBrChannel Channel { get; }
        private IDeviceServicePerUser Service { get; }
        private IConfigObserverLib ConfigObsLib { get; }
        private IBrowserInfo BrowserInfo { get; }
        private MessageWriter Writer { get; }

        public BrowserLauncher(IBrChannel channel, IDeviceServicePerUser service, IConfigObserverLib configObsLib, MessageRouter messageRouter, MessageWriter writer, IBrowserInfo browserInfo)
        {
            Channel = channel;
            Service = service;
            ConfigObsLib = configObsLib;
            // From here on, the router calls HandleMessage for each LaunchBrowserRequestV1
            // message.
            messageRouter.RegisterMessageHandler(Message.Types.LaunchBrowserRequestV1, HandleMessage);
            Writer = writer;
            BrowserInfo = browserInfo;
        }

        public override bool HandleMessage(LaunchBrowserRequestV1Message message)
        {
            // A response is written for every request, whether or not the launch succeeded, and it
            // carries the request's Id so the sender can match it.
            bool didLaunch = LaunchBrowser(message);
            SendLaunchBrowserResponse(message, didLaunch);
            return didLaunch;
        }

        private bool LaunchBrowser(LaunchBrowserRequestV1Message request)
        {
            try
            {
                // The Uri is built only to check the URL, which must be absolute. For example,
                // "example.com/page" without a scheme is rejected, and false is returned without
                // any launch.
                _ = new Uri(request.UrlSpec, UriKind.Absolute);
            }
            catch(UriFormatException e)
            {
                var message = $"Invalid URL: {request.UrlSpec}";
                LogUtils.LogError(message, e);
                SendLaunchBrowserFailedMessage($"{message}: {e.Message}");
                return false;
            }

            try
            {
                LogUtils.Log($"Launching the secure browser with URL: {request.UrlSpec}");

                // Only force the secure browser popup if it's an Edge launch or the browser is not known.
                // Calling GiveHostSvrSetForegroundPermissions if other browsers are not installed
                // can steal focus when opening an external link in original Chrome, for example.
                if (!BrowserInfo.Browser.HasValue || BrowserInfo.Browser == ExtensionUtils.Browser.Edge)
                {
                    // We need to give QuaraDexSvr foreground permissions so it can call SetForegroundWindow
                    GiveHostSvrSetForegroundPermissions();
                    // With BrChannel, the call has already been retried once after a reload, so a
                    // COMException reaching here means both attempts failed.
                    Channel.LaunchSecureBrowserFromHostSvr(request.UrlSpec);
                }
                else
                {
                    Service.LaunchSecureBrowser(request.UrlSpec);
                }

                return true;
            }
            catch(COMException e)
            {
                // Only COMException is caught. Other exceptions from either route pass through
                // HandleMessage, and no response is written for them.
                LogUtils.LogException(e);
                SendLaunchBrowserFailedMessage("LaunchSecureBrowser COM call failed");
                return false;
            }
        }

        private void SendLaunchBrowserResponse(LaunchBrowserRequestV1Message request, bool didLaunch)
        {
            var response = new LaunchBrowserResponseV1Message(request.UrlSpec, request.Id, didLaunch);
            Writer.WriteMessage(response);
        }

        private void SendLaunchBrowserFailedMessage(string errorMessage)
        {
            // Marks the failure in config before the error message is written. This flag is only
            // ever set to true here.
            ConfigObsLib.SetBoolProperty("Browser.SBX.State.HasError", true);
            var errorMsg = new HelperErrorV1Message(ChragError.LaunchBrowserFailed, errorMessage);
            Writer.WriteMessage(errorMsg);
        }

        private static string FindAllowSetForegroundExePath()
        {
            // Expects AllowSetForeground.exe in the same directory as the assembly that holds this
            // class.
            var helperPath = Path.GetDirectoryName(typeof(BrowserLauncher).Assembly.Location);
            return Path.Combine(helperPath, "AllowSetForeground.exe");
        }

        /// <summary>
        /// Every failure here is only logged and the method returns normally, so the launch still
        /// goes ahead with the channel call afterwards.
        /// </summary>
        private void GiveHostSvrSetForegroundPermissions()
        {
            // We need to find the QuaraDexSvr process that is in the current session
            int currentUserSessionId = Diagnostics.Process.GetCurrentProcess().SessionId;
            // Matches by both process name and session, so a host process that belongs to another
            // session is not chosen.
            Diagnostics.Process[] processes = Diagnostics.Process.GetProcessesByName("QuaraDexSvr").Where(p => p.SessionId == currentUserSessionId).ToArray();

            if (processes.Length < 1)
            {
                LogUtils.LogError("GiveHostSvrSetForegroundPermissions: Didn't find any QuaraDexSvr.exe processes");
                return;
            }
            if (processes.Length > 1)
            {
                // With several matches, the first element of the array gets the permission, and
                // the others are ignored.
                LogUtils.LogError($"GiveHostSvrSetForegroundPermissions: Found more than one QuaraDexSvr.exe process in the current session. Will use process ID {processes[0].Id}");
            }

            var allowSetForegroundPath = FindAllowSetForegroundExePath();
            if (!File.Exists(allowSetForegroundPath))
            {
                LogUtils.LogError($"GiveHostSvrSetForegroundPermissions: Didn't find AllowSetForeground.exe at {allowSetForegroundPath}");
                return;
            }

            // The executable receives the host process ID as its only argument. Output and error
            // are redirected so they can be logged once it exits.
            var startInfo = new Diagnostics.ProcessStartInfo()
            {
                FileName = allowSetForegroundPath,
                Arguments = processes[0].Id.ToString(),
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            var process = new Diagnostics.Process()
            {
                StartInfo = startInfo
            };

            if (!process.Start())
            {
                LogUtils.LogError("GiveHostSvrSetForegroundPermissions: Failed to start AllowSetForeground.exe");
                return;
            }

            // Waits at most 5000 ms. On timeout the process is killed, and no exit code or output
            // is read.
            if (!process.WaitForExit(5000))
            {
                process.Kill();
                LogUtils.LogError("GiveHostSvrSetForegroundPermissions: AllowSetForeground.exe timed out");
                return;
            }

            // Both streams are read only after the process has exited. Exit code 0 is logged as
            // information, and any other code is logged as an error.
            string msg = $"GiveHostSvrSetForegroundPermissions: Call to AllowSetForeground.exe returned {process.ExitCode} with stdout: '{process.StandardOutput.ReadToEnd()}' and stderr: '{process.StandardError.ReadToEnd()}'";
            if (process.ExitCode == 0)
            {
                LogUtils.Log(msg);
            }
            else
            {
                LogUtils.LogError(msg);
            }
        }
    }
}
