/*
 * Describes the malware-scanning component for the UI. It covers definition updates, a full-scan
 * toggle, enable state, behavioural protection, scheduled and drive-insertion scan settings,
 * exclusions, quarantine actions and summary strings. Most setters are asynchronous and pair with
 * a synchronous getter, and a Show or Can query gates the matching control. Three events report
 * scan, state and setting changes.
 */
using ValneMex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense
{
    public interface ISureSenseService
    {
        event EventHandler OnScanChanged;
        event EventHandler OnStateChanged;
        event EventHandler OnSettingChanged;

        bool UpdateInProgress();
        string LastUpdated();
        Task StartUpdate();

        long TotalFilesScanned();

        int NumScansInProgress();

        bool CanStartFullScan();
        bool FullScanInProgress();
        long FullScanFilesScanned();
        string FullScanDuration();
        string LastFullScan();
        bool AwaitingFullScan();

        /// <summary>
        /// Starting and stopping the full scan share this one method, whereas
        /// ISureSenseElevatedApis has a separate StopFullScan.
        /// </summary>
        Task StartStopFullScan();

        bool EnableDisableInProgress();
        bool Enabled();
        bool CanEnable();
        Task EnableDisable(bool enable);

        bool ShowBehaviouralProtection();
        bool EnableDisableBehaviouralProtectionInProgress();
        bool BehaviouralProtectionEnabled();
        bool CanEnableBehaviouralProtection();
        Task EnableDisableBehaviouralProtection(bool enable);

        bool ShowScheduledScan();
        bool CanEditScheduledScan();
        bool ScheduledScanEnabled();
        Task EnableScheduledScan(bool value);
        bool ScheduledScanDailyNotWeekly();
        Task SetScheduledScanDailyNotWeekly(bool value);
        /// <summary>
        /// Schedule time and day use DateTime and DayOfWeek here, but the matching
        /// ISureSenseElevatedApis setters take plain ints.
        /// </summary>
        DateTime ScheduledScanTime();
        Task SetScheduledScanTime(DateTime value);
        DayOfWeek ScheduledScanDay();
        Task SetScheduledScanDay(DayOfWeek value);
        bool ScheduledScanReducedSpeed();
        Task SetScheduledScanReducedSpeed(bool value);
        bool ScheduledScanPluggedInOnly();
        Task SetScheduledScanPluggedInOnly(bool value);

        bool ShowDriveInsertionScan();
        bool CanEditDriveInsertionScan();
        bool DriveInsertionScanEnabled();
        Task EnableDriveInsertionScan(bool value);
        bool DriveInsertionAutoScan();
        Task SetDriveInsertionAutoScan(bool value);
        /// <summary>
        /// Each drive-insertion scan is keyed by an int scanId, the same kind of id that
        /// ISureSenseElevatedApis.StopDriveInsertionScan takes.
        /// </summary>
        List<VolumeScanInformation> DriveInsertionScans();
        Task LaunchInsertionScan(int scanId);
        Task CancelInsertionScan(int scanId);
        Task CancelAllInsertionScans();

        bool ShowExclusions();
        bool CanManageExclusions();
        /// <summary>
        /// Exclusion changes return Task&lt;bool&gt; success flags, while the elevated folder
        /// exclusion calls return void.
        /// </summary>
        Task<bool> AddFolderExclusion(string path);
        Task<bool> RemoveFolderExclusion(string path);
        Task<List<string>> ExcludedFolders();

        Task<bool> AddProcessExclusion(string path);

        /// <summary>
        /// This enum is nested inside the interface, which C# 8 and later allow. It lets
        /// AddProcessExclusionIfRequired tell an exclusion that already exists apart from a
        /// failure, which the plain bool of AddProcessExclusion cannot do.
        /// </summary>
        public enum AddExclusionResult
        {
            Added,
            Exists,
            Failed
        }

        Task<AddExclusionResult> AddProcessExclusionIfRequired(string path);
        Task<bool> RemoveProcessExclusion(string path);
        Task<List<string>> ExcludedProcesses();

        /// <summary>
        /// Delete and restore here both take a path and a hash, though the elevated Restore takes
        /// only the hash.
        /// </summary>
        Task DeleteFile(string path, string hash);
        Task RestoreFile(string path, string hash);
        bool ShowRestoredFiles();
        List<string> RestoredFiles();
        
        Task QuarantineFile(string path);

        bool CanUpdateDefinitions();
        bool ShowDefinitionsUpdateFailure();
        string MalwareDefinitionsVersion();

        string AppPackSummary();

        string IncompatibleProductList();
    }
}
