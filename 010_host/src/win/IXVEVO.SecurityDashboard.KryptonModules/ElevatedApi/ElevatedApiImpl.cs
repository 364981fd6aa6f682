/*
 * Routes elevated requests, each identified by a Guid, to static handlers that take a JSON string
 * argument and return a JSON response string. GetApi hands back the handler for a known id, and
 * the caller then invokes it with the serialized argument. Most handlers parse their argument with
 * ParseArg and reject a missing wrapper or missing data with a Success=false response. They then
 * create a fresh service object in a using block, call Fetch on it, log an event and wrap the
 * service call's boolean in MakeResponse. No state is kept between calls, because every handler
 * opens and disposes its own service object. The credential protection handlers skip the service
 * object and set a property through CppLibs.
 */
using System;
using System.Text.Json;
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;


namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    /// <summary>
    /// Stateless implementation of IModuleApi: it has no fields, and all of its behaviour lives in
    /// static handlers looked up by GetApi.
    /// </summary>
    internal sealed class ElevatedApiImpl : IModuleApi
    {
        /// <summary>
        /// Compares apiId against each known id in turn and returns the first matching handler as a
        /// delegate. An unknown id falls through to null, so callers must check for null before
        /// invoking. If two ids were ever equal, only the earlier check would be reachable.
        /// </summary>
        public Func<string, string>? GetApi(Guid apiId)
        {
            if (apiId == ElevatedApiIds.SureClickEnableId) { return DoSureClickEnable; }
            if (apiId == ElevatedApiIds.SureClickDisableId) { return DoSureClickDisable; }
            if (apiId == ElevatedApiIds.SureSenseEnableId) { return DoSureSenseEnable; }
            if (apiId == ElevatedApiIds.SureSenseDisableId) { return DoSureSenseDisable; }
            if (apiId == ElevatedApiIds.SureSenseDeleteId) { return DoSureSenseDelete; }
            if (apiId == ElevatedApiIds.SureSenseRestoreId) { return DoSureSenseRestore; }
            if (apiId == ElevatedApiIds.SureSenseStopFullScanId) { return DoSureSenseStopFullScan; }
            if (apiId == ElevatedApiIds.SureSenseStopQuickScanId) { return DoSureSenseStopQuickScan; }
            if (apiId == ElevatedApiIds.SureSenseStopDriveInsertionScanId) { return DoSureSenseStopDriveInsertionScan; }
            if (apiId == ElevatedApiIds.SureSenseStopDriveInsertionScansId) { return DoSureSenseStopDriveInsertionScans; }
            if (apiId == ElevatedApiIds.SureSenseBehaviouralProtectionEnableId) { return DoSureSenseBehaviouralProtectionEnable; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanEnableId) { return DoSureSenseScheduledScanEnable; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanDailyNotWeeklyId) { return DoSureSenseScheduledScanDailyNotWeekly; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanTimeId) { return DoSureSenseScheduledScanTime; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanDayId) { return DoSureSenseScheduledScanDay; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanReducedSpeedId) { return DoSureSenseScheduledScanReducedSpeed; }
            if (apiId == ElevatedApiIds.SureSenseScheduledScanPluggedInOnlyId) { return DoSureSenseScheduledScanPluggedInOnly; }
            if (apiId == ElevatedApiIds.SureSenseDriveInsertionScanEnableId) { return DoSureSenseDriveInsertionScanEnable; }
            if (apiId == ElevatedApiIds.SureSenseDriveInsertionAutoScanId) { return DoSureSenseDriveInsertionAutoScan; }
            if (apiId == ElevatedApiIds.SureSenseAddFolderExclusionId) { return DoSureSenseAddFolderExclusion; }
            if (apiId == ElevatedApiIds.SureSenseRemoveFolderExclusionId) { return DoSureSenseRemoveFolderExclusion; }
            if (apiId == ElevatedApiIds.SureSenseGetFolderExclusionId) { return DoSureSenseGetFolderExclusions; }
            if (apiId == ElevatedApiIds.SureSenseAddProcessExclusionId) { return DoSureSenseAddProcessExclusion; }
            if (apiId == ElevatedApiIds.SureSenseRemoveProcessExclusionId) { return DoSureSenseRemoveProcessExclusion; }
            if (apiId == ElevatedApiIds.SureSenseGetProcessExclusionId) { return DoSureSenseGetProcessExclusions; }
            if (apiId == ElevatedApiIds.CredentialProtectionEnableId) { return DoCredentialProtectionEnable; }
            if (apiId == ElevatedApiIds.CredentialProtectionDisableId) { return DoCredentialProtectionDisable; }

            // No handler matches this id, so null tells the caller that this module does not serve
            // the request.
            return null;
        }

        /// <summary>
        /// Deserializes the raw JSON argument into T and turns any exception into a null return,
        /// for example malformed JSON or a null string, which makes Deserialize throw
        /// ArgumentNullException. The JSON literal null also comes back as null. Every caller
        /// treats null as a parse failure and replies with Success=false.
        /// </summary>
        private static T? ParseArg<T>(string arg) where T : class
        {
            // The full argument text, which may include file paths, is written at verbose level
            // before parsing, so the log shows the input even when parsing fails.
            Log.Verbose("Json arg: " + arg);
            try
            {
                return JsonSerializer.Deserialize<T>(arg);
            }
            catch (Exception e)
            {
                Log.Error("Failed to parse json: " + e);
                return null;
            }
        }

        /// <summary>
        /// Builds the generic reply used by most handlers, carrying only the Success flag
        /// serialized from ElevatedApiResponse.
        /// </summary>
        private static string MakeResponse(bool result)
        {
            var r = new ElevatedApiResponse { Success = result };
            return JsonSerializer.Serialize(r);
        }

        /// <summary>
        /// Existing defaults to null, so an ordinary add leaves it unset; only the already-excluded
        /// branch of DoSureSenseAddProcessExclusion passes true.
        /// </summary>
        private static string MakeAddProcessExclusionResponse(bool result, bool? existing = null)
        {
            var r = new ElevatedApiAddProcessExclusionResponse { Success = result, Existing = existing };
            return JsonSerializer.Serialize(r);
        }

        private static string MakeGetExclusionsResponse(bool result, string[] exclusions)
        {
            // The collection expression copies the array into whatever collection type Exclusions
            // declares.
            var r = new ElevatedApiGetExclusionsResponse { Success = result, Exclusions = [.. exclusions] };
            return JsonSerializer.Serialize(r);
        }

        /// <summary>
        /// Takes no argument, and arg is ignored. The service object is built, fetched and then
        /// used. The using declaration disposes it when the method returns, after BrEnable's result
        /// has been serialized.
        /// </summary>
        private static string DoSureClickEnable(string arg)
        {
            using var deviceApi = new DeviceServiceSM();
            deviceApi.Fetch();
            Log.Event("Enable Sure Click");
            return MakeResponse(deviceApi.BrEnable());
        }

        private static string DoSureClickDisable(string arg)
        {
            // Disabling needs a string in Data. Only null is rejected here, so an empty string is
            // still passed on to BrDisable, unlike handlers that use IsNullOrEmpty.
            var args = ParseArg<ElevatedApiStringArg>(arg);
            if (args == null || args.Data == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var deviceApi = new DeviceServiceSM();
            deviceApi.Fetch();
            Log.Event("Disable Sure Click");
            return MakeResponse(deviceApi.BrDisable(args.Data));
        }

        /// <summary>
        /// Same shape as DoSureClickEnable but against SureSenseInterfaceService, and with no
        /// argument.
        /// </summary>
        private static string DoSureSenseEnable(string arg)
        {
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Enable Sure Sense");
            return MakeResponse(sureSense.EnableProtection());
        }

        private static string DoSureSenseDisable(string arg)
        {
            // Like DoSureClickDisable, this rejects only a null Data; an empty string reaches
            // DisableProtection.
            var args = ParseArg<ElevatedApiStringArg>(arg);
            if (args == null || args.Data == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Disable Sure Sense");
            return MakeResponse(sureSense.DisableProtection(args.Data));
        }

        private static string DoSureSenseDelete(string arg)
        {
            // The delete request needs both Path and Hash. Each is checked separately so the log
            // states which one was missing. Path is checked first, so an argument missing both
            // only reports the path.
            var args = ParseArg<ElevatedApiDeleteFileArgs>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }
            if (string.IsNullOrEmpty(args.Path))
            {
                Log.Error("Failed to get path from arg: " + arg);
                return MakeResponse(false);
            }
            if (string.IsNullOrEmpty(args.Hash))
            {
                Log.Error("Failed to get hash from arg: " + arg);
                return MakeResponse(false);
            }
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Delete file");
            // The hash is passed first and the path second, the reverse of their order in the
            // argument object.
            return MakeResponse(sureSense.DeleteQuarantinedFile(args.Hash, args.Path));
        }

        private static string DoSureSenseRestore(string arg)
        {
            // Restoring uses a single string, and null or empty are both rejected here.
            var args = ParseArg<ElevatedApiStringArg>(arg);
            if (args == null || string.IsNullOrEmpty(args.Data))
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Restore file");
            return MakeResponse(sureSense.RestoreQuarantinedFile(args.Data));
        }

        private static string DoSureSenseStopFullScan(string arg)
        {
            // Stopping the full scan needs no argument; the boolean from StopFullScan is returned
            // unchanged.
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Stop Sure Sense full scan");
            return MakeResponse(sureSense.StopFullScan());
        }

        private static string DoSureSenseStopQuickScan(string arg)
        {
            return MakeResponse(false);
        }

        private static string DoSureSenseStopDriveInsertionScan(string arg)
        {
            // Only the wrapper object is checked. Data goes to CancelInsertionScan without any
            // range check here, so a JSON object that omits Data passes along that field's default
            // value.
            var args = ParseArg<ElevatedApiIntArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Stop Sure Sense drive insertion scan");
            return MakeResponse(sureSense.CancelInsertionScan(args.Data));
        }

        private static string DoSureSenseStopDriveInsertionScans(string arg)
        {
            // Cancels every drive insertion scan at once, with no argument, unlike the single-scan
            // handler above that needs an id.
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Stop Sure Sense drive insertion scans");
            return MakeResponse(sureSense.CancelAllInsertionScans());
        }

        private static string DoSureSenseBehaviouralProtectionEnable(string arg)
        {
            // From here on the setters follow one pattern: parse a bool or int wrapper, reject
            // only a null wrapper, then forward Data to the matching service setter.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set behavioural protection enable");
            return MakeResponse(sureSense.EnableBehaviouralProtection(args.Data));
        }

        private static string DoSureSenseScheduledScanEnable(string arg)
        {
            // Turns the scheduled scan on or off according to the bool in Data.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan enable");
            return MakeResponse(sureSense.EnableScheduledScan(args.Data));
        }

        private static string DoSureSenseScheduledScanDailyNotWeekly(string arg)
        {
            // The bool picks between daily and weekly scheduling, as passed to
            // SetScheduledScanDailyNotWeekly.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan daily not weekly");
            return MakeResponse(sureSense.SetScheduledScanDailyNotWeekly(args.Data));
        }

        private static string DoSureSenseScheduledScanTime(string arg)
        {
            // The time value is forwarded as an int with no range check in this method; any limits
            // are up to SetScheduledScanTime.
            var args = ParseArg<ElevatedApiIntArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan time");
            return MakeResponse(sureSense.SetScheduledScanTime(args.Data));
        }

        private static string DoSureSenseScheduledScanDay(string arg)
        {
            // Same as the time setter: the day value is forwarded without checking its range here.
            var args = ParseArg<ElevatedApiIntArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan day");
            return MakeResponse(sureSense.SetScheduledScanDay(args.Data));
        }

        private static string DoSureSenseScheduledScanReducedSpeed(string arg)
        {
            // Forwards the reduced speed flag for scheduled scans.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan reduced speed");
            return MakeResponse(sureSense.SetScheduledScanReducedSpeed(args.Data));
        }

        private static string DoSureSenseScheduledScanPluggedInOnly(string arg)
        {
            // Forwards the plugged-in-only flag for scheduled scans.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set scheduled scan plugged in only");
            return MakeResponse(sureSense.SetScheduledScanPluggedInOnly(args.Data));
        }

        private static string DoSureSenseDriveInsertionScanEnable(string arg)
        {
            // Turns drive insertion scanning on or off.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set drive insertion scan enable");
            return MakeResponse(sureSense.EnableDriveInsertionScan(args.Data));
        }

        private static string DoSureSenseDriveInsertionAutoScan(string arg)
        {
            // Sets whether inserted drives are scanned automatically.
            var args = ParseArg<ElevatedApiBoolArg>(arg);
            if (args == null)
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Set drive insertion auto scan");
            return MakeResponse(sureSense.SetDriveInsertionAutoScan(args.Data));
        }

        private static string DoSureSenseAddFolderExclusion(string arg)
        {
            var args = ParseArg<ElevatedApiStringArg>(arg);
            // Folder exclusions need a non-empty path; null and empty are both rejected before any
            // service object is created.
            if (args == null || string.IsNullOrEmpty(args.Data))
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Add folder exclusion");
            return MakeResponse(sureSense.AddFolderExclusion(args.Data));
        }

        private static string DoSureSenseRemoveFolderExclusion(string arg)
        {
            var args = ParseArg<ElevatedApiStringArg>(arg);
            // Removal uses the same non-empty check as adding.
            if (args == null || string.IsNullOrEmpty(args.Data))
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Remove folder exclusion");
            return MakeResponse(sureSense.RemoveFolderExclusion(args.Data));
        }

        /// <summary>
        /// A read-only query, logged at debug level rather than as an event. Success is set to true
        /// unconditionally, so the reply does not tell a failed read apart from an empty list.
        /// </summary>
        private static string DoSureSenseGetFolderExclusions(string arg)
        {
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Debug("Get folder exclusions");
            var exclusions = sureSense.GetStringListProperty(SureSenseProperty.WriterExcludedFolders);
            return MakeGetExclusionsResponse(true, exclusions);
        }

        // Return true if the path is within an excluded folder (case-insensitive prefix match) or matches an excluded process path
        private static bool IsAlreadyExcluded(string path, string[] excludedFolders, string[] excludedProcesses)
        {
            // Both sides are trimmed and lowercased with the invariant culture so that case and
            // surrounding spaces do not matter. Separators are not normalized, so forward slashes
            // never match backslashes.
            var normalized = path.Trim().ToLowerInvariant();
            foreach (var folder in excludedFolders)
            {
                var normalizedFolder = folder.Trim().ToLowerInvariant();
                // A trailing backslash is added so the prefix only matches whole folder names. For
                // example, the folder "C:\Tools" becomes "c:\tools\", which matches
                // "C:\Tools\a.exe" but not "C:\ToolsX\a.exe". A path equal to the folder itself,
                // "C:\Tools", does not match either.
                if (!normalizedFolder.EndsWith("\\"))
                {
                    normalizedFolder += '\\';
                }
                if (normalized.StartsWith(normalizedFolder))
                {
                    return true;
                }
            }
            // Process entries must equal the whole normalized path, so a process excluded as
            // "C:\App\x.exe" matches " c:\app\X.EXE " but not a different file in the same folder.
            foreach (var proc in excludedProcesses)
            {
                if (normalized == proc.Trim().ToLowerInvariant())
                {
                    return true;
                }
            }
            return false;
        }

        private static string DoSureSenseAddProcessExclusion(string arg)
        {
            // The add request carries a Path, which must be non-empty, and a CheckExisting flag
            // that decides whether current exclusions are consulted first.
            var args = ParseArg<ElevatedApiAddProcessExclusionArgs>(arg);
            if (args == null || string.IsNullOrEmpty(args.Path))
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            // The event is logged before the existing-exclusion check, so it is recorded even when
            // nothing ends up being added.
            Log.Event("Add process exclusion");

            // When CheckExisting is set, both exclusion lists are read from the same fetched
            // service object. If the path is already covered by a folder or process entry, the
            // reply is Success=true and Existing=true, and AddProcessExclusion is never called.
            if (args.CheckExisting)
            {
                var excludedFolders = sureSense.GetStringListProperty(SureSenseProperty.WriterExcludedFolders);
                var excludedProcesses = sureSense.GetStringListProperty(SureSenseProperty.WriterExcludedProcesses);
                if (IsAlreadyExcluded(args.Path, excludedFolders, excludedProcesses))
                {
                    return MakeAddProcessExclusionResponse(true, existing: true);
                }
            }

            // This is reached when CheckExisting is false or the path is not yet covered. The
            // reply carries the add result and leaves Existing null.
            var success = sureSense.AddProcessExclusion(args.Path);
            return MakeAddProcessExclusionResponse(success);
        }

        private static string DoSureSenseRemoveProcessExclusion(string arg)
        {
            // Removal takes the process path as a plain string and rejects null or empty.
            var args = ParseArg<ElevatedApiStringArg>(arg);
            if (args == null || string.IsNullOrEmpty(args.Data))
            {
                Log.Error("Failed to parse arg: " + arg);
                return MakeResponse(false);
            }

            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Event("Remove process exclusion");
            return MakeResponse(sureSense.RemoveProcessExclusion(args.Data));
        }

        private static string DoSureSenseGetProcessExclusions(string arg)
        {
            // Mirrors DoSureSenseGetFolderExclusions but reads the process list; Success is again
            // always true.
            using var sureSense = new SureSenseInterfaceService();
            sureSense.Fetch();
            Log.Debug("Get process exclusions");
            var exclusions = sureSense.GetStringListProperty(SureSenseProperty.WriterExcludedProcesses);
            return MakeGetExclusionsResponse(true, exclusions);
        }

        /// <summary>
        /// Turns credential protection on by setting "Phishing.UserEnabled" to true through CppLibs
        /// instead of a service object. Success is true whenever SetProperty returns without
        /// throwing; any exception is logged and reported as false.
        /// </summary>
        private static string DoCredentialProtectionEnable(string arg)
        {
            Log.Event("Enable Credential Protection");

            try
            {
                CppLibs.SetProperty("Phishing.UserEnabled", true);
                return MakeResponse(true);
            }
            catch (Exception e)
            {
                Log.Error("Failed to enable credential protection: " + e);
                return MakeResponse(false);
            }
        }

        /// <summary>
        /// Mirror of DoCredentialProtectionEnable that writes false to the same property, with the
        /// same exception-to-false handling.
        /// </summary>
        private static string DoCredentialProtectionDisable(string arg)
        {
            Log.Event("Disable Credential Protection");

            try
            {
                CppLibs.SetProperty("Phishing.UserEnabled", false);
                return MakeResponse(true);
            }
            catch (Exception e)
            {
                Log.Error("Failed to disable credential protection: " + e);
                return MakeResponse(false);
            }
        }
    }
}
