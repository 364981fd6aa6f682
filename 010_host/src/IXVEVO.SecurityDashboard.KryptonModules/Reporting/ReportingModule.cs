using System;
using System.IO;
using System.Threading.Tasks;
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Reporting
{
    /// <summary>
    ///     Honeycomb module implementation for the reporting module.
    /// </summary>
    public sealed class ReportingModule : IModule, ILogCollector
    {
        public ReportingModule()
        {
            SdkIdentifier = ReportingModuleInfo.Instance.SdkIdentifier;
            Version = ReportingModuleInfo.Instance.Version;
        }

        /// <summary>
        ///     Gets the SDK identifier that uniquely identifies this module.
        /// </summary>
        public SdkIdentifier SdkIdentifier { get; }

        /// <summary>
        ///     Gets the version of the module.
        /// </summary>
        public Version Version { get; }

        public void Load()
        {
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Trigger collection of the logs using BrLogMgr.exe to collect logs
        /// </summary>
        public Task<string> CollectLogs()
        {
            // Under CommonApplicationData, so the folder is shared by all users.
            string tempLogMgrDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bralara", "vSentry", "Temp");
            // A GUID file name keeps each report distinct and avoids overwriting earlier ones.
            string errorReportPath = Path.Combine(tempLogMgrDir, Guid.NewGuid() + ".7z");

            try
            {
                // Does nothing if the folder already exists.
                Directory.CreateDirectory(tempLogMgrDir);

                // Plain concatenation, so InstallLaunchDir must end with a path separator.
                var brLogMgrPath = Utils.InstallLaunchDir() + "servers\\BrLogMgr.exe";
                var brLogMgrArgs = $"zip --output_zip=\"{errorReportPath}\" --all_users";
                Log.Info($"Calling {brLogMgrPath} with args {brLogMgrArgs}");
                // Any nonzero exit code becomes an exception that the catch below logs.
                int exitCode = Utils.Call(brLogMgrPath, brLogMgrArgs, outputResult: false, waitForExit: false).ExitCode;
                if (exitCode != 0)
                {
                    throw new Exception($"BrLogMgr failed to save error report with exit code 0x{exitCode:X}");
                }
            }
            catch (Exception e)
            {
                // We don't want to crash, so just log instead and hope for the best
                Log.Error($"Failed to save logs to {errorReportPath} - {e.Message}");
            }

            // The path is returned even when collection failed, so callers cannot assume the file
            // exists.
            return Task.FromResult(errorReportPath);
        }

        /// <summary>
        /// Clear logs using BrLogMgr
        /// </summary>
        public Task ClearLogs()
        {
            try
            {
                var brLogMgrPath = Utils.InstallLaunchDir() + "servers\\BrLogMgr.exe";
                // Keeping zero files and zero dumps removes all of them for every user.
                var brLogMgrArgs = $"rotate --files_to_keep=0 --dumps_to_keep=0 --all_users";
                Log.Info($"Calling {brLogMgrPath} with args {brLogMgrArgs}");
                int exitCode = Utils.Call(brLogMgrPath, brLogMgrArgs, outputResult: false, waitForExit: false).ExitCode;
                if (exitCode != 0)
                {
                    throw new Exception($"BrLogMgr failed to clear logs with exit code 0x{exitCode:X}");
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to clear logs - {e.Message}");
            }

            // Always completes. Failures are only logged.
            return Task.CompletedTask;
        }
    }
}
