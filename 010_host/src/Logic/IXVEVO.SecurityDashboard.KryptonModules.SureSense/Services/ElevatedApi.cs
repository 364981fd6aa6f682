/*
 * Groups direct, synchronous enable and disable calls for three protection components, and each
 * disable call carries a reason string. The third interface also covers quarantine actions, scan
 * cancellation, scheduled and drive-insertion scan settings, and folder and process exclusions.
 * These calls match many of the task-returning methods of ISureSenseService.
 */
using ValneMex;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public interface ICredentialProtectionElevatedApis
    {
        void Enable();
        void Disable(string reason);
    }

    public interface ISureClickElevatedApis
    {
        void Enable();
        void Disable(string reason);
    }

    public interface ISureSenseElevatedApis
    {
        void Enable();
        void Disable(string reason);
        /// <summary>
        /// Delete needs both a path and a hash, while Restore identifies the item by hash alone.
        /// </summary>
        void Delete(string path, string hash);
        void Restore(string hash);
        void StopFullScan();
        void StopQuickScan();
        /// <summary>
        /// One drive-insertion scan is stopped by its integer id; the next member stops all of them
        /// without an id.
        /// </summary>
        void StopDriveInsertionScan(int scanId);
        void StopDriveInsertionScans();
        void SetBehaviouralProtectionEnable(bool value);
        void SetScheduledScanEnable(bool value);
        void SetScheduledScanDailyNotWeekly(bool value);
        /// <summary>
        /// Day and time are plain ints here, whereas ISureSenseService exposes them as DayOfWeek
        /// and DateTime.
        /// </summary>
        void SetScheduledScanDay(int day);
        void SetScheduledScanTime(int time);
        void SetScheduledScanReducedSpeed(bool value);
        void SetScheduledScanPluggedInOnly(bool value);
        void SetDriveInsertionScanEnable(bool value);
        void SetDriveInsertionAutoScan(bool value);

        void AddFolderExclusion(string path);
        void RemoveFolderExclusion(string path);
        List<string> GetFolderExclusions();
        /// <summary>
        /// Only the process exclusion add returns a result and takes a checkExisting flag; the
        /// folder add returns nothing.
        /// </summary>
        bool AddProcessExclusion(string path, bool checkExisting);
        void RemoveProcessExclusion(string path);
        List<string> GetProcessExclusions();
    }
}
