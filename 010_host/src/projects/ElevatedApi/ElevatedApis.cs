/*
 * Client-side wrappers for privileged operations. Each method builds a typed request with a fixed
 * id from ElevatedApiIds and passes it to the shared IModuleApiInvoker. It then runs the returned
 * JSON text through the base class's checks. Those checks deserialize into a response type and
 * throw when the reply is absent or not successful. For list and process-exclusion calls they also
 * pull out the extra payload, so callers get a completed call, a value or an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

using ValneMex;

using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public interface ISureClickElevatedApis
    {
        void Enable();
        void Disable(string reason);
    }

    public interface ISureSenseElevatedApis
    {
        void Enable();
        void Disable(string reason);
        void Delete(string path, string hash);
        void Restore(string hash);
        void StopFullScan();
        void StopQuickScan();
        void StopDriveInsertionScan(int scanId);
        void StopDriveInsertionScans();
        void SetBehaviouralProtectionEnable(bool enable);
        void SetScheduledScanEnable(bool enable);
        void SetScheduledScanDailyNotWeekly(bool value);
        void SetScheduledScanTime(int value);
        void SetScheduledScanDay(int value);
        void SetScheduledScanReducedSpeed(bool value);
        void SetScheduledScanPluggedInOnly(bool value);
        void SetDriveInsertionScanEnable(bool enable);
        void SetDriveInsertionAutoScan(bool value);
        void AddFolderExclusion(string path);
        void RemoveFolderExclusion(string path);
        List<string> GetFolderExclusions();
        /// <summary>
        /// Returns false only when checkExisting is true and the reply's Existing field is true;
        /// every other successful reply gives true.
        /// </summary>
        bool AddProcessExclusion(string path, bool checkExisting);
        void RemoveProcessExclusion(string path);
        List<string> GetProcessExclusions();
    }

    public interface ICredentialProtectionElevatedApis
    {
        void Enable();
        void Disable(string reason);
    }

    /// <summary>
    /// Base for the wrapper classes. It holds the injected invoker and the reply helpers, which are
    /// static because they look only at the reply text.
    /// </summary>
    public abstract class ElevatedApis
    {
        protected readonly IModuleApiInvoker mModuleApiInvoker;

        protected ElevatedApis(IModuleApiInvoker moduleApiInvoker)
        {
            mModuleApiInvoker = moduleApiInvoker;
        }

        /// <summary>
        /// Logs the raw reply, then deserializes it with default System.Text.Json options, so
        /// property names must match T's members case-sensitively. A null string throws
        /// ArgumentNullException and malformed JSON throws JsonException. A JSON null literal
        /// yields null and is turned into an exception here. A reply whose Success is false throws
        /// without echoing the text. The typed object is returned so callers can read extra fields.
        /// </summary>
        private static T CheckResponse<T>(string response) where T : ElevatedApiResponse
        {
            Log.Verbose($"Json response: {response}");
            var deserializedResponse = JsonSerializer.Deserialize<T>(response);
            if (deserializedResponse == null)
            {
                throw new Exception($"Failed to get response: {response}");
            }

            if (!deserializedResponse.Success)
            {
                throw new Exception("Elevated operation failed");
            }

            return deserializedResponse;
        }

        /// <summary>
        /// Used by operations that return nothing; only success matters, so the deserialized object
        /// is discarded.
        /// </summary>
        protected static void CheckResponse(string response)
        {
            CheckResponse<ElevatedApiResponse>(response);
        }

        /// <summary>
        /// With checkExisting false the result is always true. With it true, Existing decides:
        /// Existing true gives false, Existing false gives true, and a reply without Existing gives
        /// true.
        /// </summary>
        protected static bool CheckAddProcessExclusionResponse(string response, bool checkExisting)
        {
            var deserializedResponse = CheckResponse<ElevatedApiAddProcessExclusionResponse>(response);
            
            if (checkExisting)
            {
                if (deserializedResponse.Existing != null)
                {
                    return !deserializedResponse.Existing.Value;
                }
            }

            return true;
        }

        protected static List<string> CheckGetExclusionsResponse(string response)
        {
            var deserializedResponse = CheckResponse<ElevatedApiGetExclusionsResponse>(response);
            // A missing list throws, while an empty list is returned as is, so "no exclusions"
            // stays distinct from a reply lacking the field.
            if (deserializedResponse.Exclusions == null)
            {
                throw new Exception($"Elevated operation response did not contain exclusions list");
            }

            return deserializedResponse.Exclusions;
        }
    }

    /// <summary>
    /// Each method sends one request tagged with a SureClick operation id and throws if the reply
    /// is not a success.
    /// </summary>
    public sealed class SureClickElevatedApis : ElevatedApis, ISureClickElevatedApis
    {
        public SureClickElevatedApis(IModuleApiInvoker moduleApiInvoker) : base(moduleApiInvoker)
        {
        }

        public void Enable()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureClickEnableId)).Result);
        }

        public void Disable(string reason)
        {
            // The reason text is sent unchanged; no null or empty check happens before the call.
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureClickDisableId, reason)).Result);
        }
    }

    /// <summary>
    /// Each method maps to one ElevatedApiIds entry, and the request type (void, bool, int, string,
    /// delete or process exclusion) follows the argument shape.
    /// </summary>
    public sealed class SureSenseElevatedApis : ElevatedApis, ISureSenseElevatedApis
    {
        public SureSenseElevatedApis(IModuleApiInvoker moduleApiInvoker) : base(moduleApiInvoker)
        {
        }

        public void Enable()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseEnableId)).Result);
        }

        public void Disable(string reason)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureSenseDisableId, reason)).Result);
        }

        public void Delete(string path, string hash)
        {
            // Path and hash go together in one DeleteApiDataIn request, whereas Restore sends only
            // the hash.
            CheckResponse(mModuleApiInvoker.Invoke(new DeleteApiDataIn(ElevatedApiIds.SureSenseDeleteId, path, hash)).Result);
        }

        public void Restore(string hash)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureSenseRestoreId, hash)).Result);
        }

        public void StopFullScan()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseStopFullScanId)).Result);
        }

        public void StopQuickScan()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseStopQuickScanId)).Result);
        }

        /// <summary>
        /// Stops one scan by its id; StopDriveInsertionScans sends no id at all.
        /// </summary>
        public void StopDriveInsertionScan(int scanId)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new IntApiDataIn(ElevatedApiIds.SureSenseStopDriveInsertionScanId, scanId)).Result);
        }

        public void StopDriveInsertionScans()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseStopDriveInsertionScansId)).Result);
        }

        public void SetBehaviouralProtectionEnable(bool enable)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseBehaviouralProtectionEnableId, enable)).Result);
        }

        public void SetScheduledScanEnable(bool enable)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseScheduledScanEnableId, enable)).Result);
        }

        public void SetScheduledScanDailyNotWeekly(bool value)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseScheduledScanDailyNotWeeklyId, value)).Result);
        }

        public void SetScheduledScanTime(int value)
        {
            // The int is forwarded unchanged; no range check happens on this side.
            CheckResponse(mModuleApiInvoker.Invoke(new IntApiDataIn(ElevatedApiIds.SureSenseScheduledScanTimeId, value)).Result);
        }

        public void SetScheduledScanDay(int value)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new IntApiDataIn(ElevatedApiIds.SureSenseScheduledScanDayId, value)).Result);
        }

        public void SetScheduledScanReducedSpeed(bool value)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseScheduledScanReducedSpeedId, value)).Result);
        }

        public void SetScheduledScanPluggedInOnly(bool value)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseScheduledScanPluggedInOnlyId, value)).Result);
        }

        public void SetDriveInsertionScanEnable(bool enable)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseDriveInsertionScanEnableId, enable)).Result);
        }

        public void SetDriveInsertionAutoScan(bool value)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new BoolApiDataIn(ElevatedApiIds.SureSenseDriveInsertionAutoScanId, value)).Result);
        }

        public void AddFolderExclusion(string path)
        {
            // The path is sent exactly as given, with no normalization, so two spellings of one
            // folder arrive as different strings.
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureSenseAddFolderExclusionId, path)).Result);
        }

        public void RemoveFolderExclusion(string path)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureSenseRemoveFolderExclusionId, path)).Result);
        }

        public List<string> GetFolderExclusions()
        {
            // Returns the list object taken from the deserialized reply; each call makes a fresh
            // request and so yields a fresh list.
            return CheckGetExclusionsResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseGetFolderExclusionId)).Result);
        }

        public bool AddProcessExclusion(string path, bool checkExisting)
        {
            // checkExisting is used twice: it is sent in the request, and it is passed again to
            // decide how the reply's Existing field is read.
            return CheckAddProcessExclusionResponse(mModuleApiInvoker.Invoke(new ProcessExclusionApiDataIn(ElevatedApiIds.SureSenseAddProcessExclusionId, path, checkExisting)).Result, checkExisting);
        }

        public void RemoveProcessExclusion(string path)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.SureSenseRemoveProcessExclusionId, path)).Result);
        }

        public List<string> GetProcessExclusions()
        {
            return CheckGetExclusionsResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.SureSenseGetProcessExclusionId)).Result);
        }
    }

    /// <summary>
    /// Same pattern as SureClickElevatedApis, but using the credential-protection operation ids.
    /// </summary>
    public sealed class CredentialProtectionElevatedApis : ElevatedApis, ICredentialProtectionElevatedApis
    {
        public CredentialProtectionElevatedApis(IModuleApiInvoker moduleApiInvoker) : base(moduleApiInvoker)
        {
        }

        public void Enable()
        {
            CheckResponse(mModuleApiInvoker.Invoke(new VoidApiDataIn(ElevatedApiIds.CredentialProtectionEnableId)).Result);
        }

        public void Disable(string reason)
        {
            CheckResponse(mModuleApiInvoker.Invoke(new StringApiDataIn(ElevatedApiIds.CredentialProtectionDisableId, reason)).Result);
        }
    }
}
