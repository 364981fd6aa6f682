/*
 * Sends an apply-license job to an agent runner as JSON and turns the agent's JSON reply into an
 * ApplyLicenseOutcome. The call runs on a thread-pool thread and allows up to two minutes for the
 * agent. If the reply has an "outcome" field, that value is returned directly. If it does not, the
 * older reply fields are checked in order to pick an outcome: status_code, then error, then
 * success and activated, then error_code. The nested job and reply classes are used only for this
 * serialization.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.License
{
    public class AgentInterface
    {
        /// <summary>
        /// Base for job payloads: the job type is written to the JSON as "type", and each subclass
        /// sets it in its constructor.
        /// </summary>
        class AgentJob
        {
            [JsonPropertyName("type")]
            public int Type { get; set; }
        }

        /// <summary>
        /// Serializes as {"type":312,"license_number":"&lt;number&gt;"}. The license number
        /// defaults to an empty string, never null.
        /// </summary>
        class ApplyLicenseJob : AgentJob
        {
            [JsonPropertyName("license_number")]
            public string LicenseNumber { get; set; } = "";

            public ApplyLicenseJob()
            {
                Type = 312; // JOB_TYPE_APPLY_LICENSE
            }
        }

        /// <summary>
        /// The agent's numeric "outcome" is read straight into this enum, so these numbers must
        /// stay as they are. Values missing from the list still deserialize, and ApplyLicense then
        /// returns them unchanged.
        /// </summary>
        public enum ApplyLicenseOutcome {
            // Success - this device has a license
            Success = 0,
            // Queued - this device joined the queue to be given a license when one is available
            AwaitingActivate = 1,
            Timeout = 2,
            UnexpectedError = 3,

            /// <summary>
            /// Produced only by the fallback path, when the reply has a status_code other than 200.
            /// </summary>
            HttpRequestFailed = 10,
            InvalidRequest = 20,

            /// <summary>
            /// Fallback for an error_code string that has no matching case below.
            /// </summary>
            LicenseAssignmentFailed = 21,
            DeviceNotFound = 22,
            RegistrationRequired = 23,
            NotEligible = 24,
            NoLicense = 25,
            LicenseInUse = 26,
            LicenseNotFound = 27,
            NotWps = 28,
            NotSingleUser = 29,
            ServerError = 30
        };

        /// <summary>
        /// Every field is nullable so the mapping can tell a missing property apart from 0 or
        /// false. The null checks in ApplyLicense depend on this.
        /// </summary>
        class ApplyLicenseResponseJson
        {
            [JsonPropertyName("outcome")]
            public ApplyLicenseOutcome? Outcome { get; set; }

            [JsonPropertyName("success")]
            public bool? Success { get; set; } // Set by agent if this was executed
            [JsonPropertyName("activated")]
            public bool? Activated { get; set; }

            // Below is legacy for before job outcomes, keeping around just in case something goes wrong somewhere. If a new field is missing we fallback to this.

            [JsonPropertyName("error")]
            public int? Error { get; set; }
            [JsonPropertyName("pre_api_failure")]
            public int? PreApiFailure { get; set; }
            [JsonPropertyName("error_code")]
            public string? ErrorCode { get; set; }
            [JsonPropertyName("status_code")]
            public int? StatusCode { get; set; }
        }

        public static async Task<ApplyLicenseOutcome> ApplyLicense(string licenseNumber) {
            var job = new ApplyLicenseJob { LicenseNumber = licenseNumber };
            var job_json = JsonSerializer.Serialize(job);
            // A new runner is created for each call, and none is shared between calls.
            var runner = new AgentRunnerClass() as IAgentRunner;
            // 60 * 2 * 1000 = 120000 ms.
            long timeout_ms = 60 * 2 * 1000; // 2 minutes
            // DoJob blocks until it returns. Task.Run keeps that wait off the caller's thread, and
            // ConfigureAwait(false) lets the rest of this method run on a pool thread.
            var response_jsonC = await Task.Run(() => { return runner.DoJob(0, job_json, timeout_ms); }).ConfigureAwait(false);
            var response_json = response_jsonC;

            Log.Debug("Apply license job reponse: " + response_json);
            // Malformed JSON makes the deserializer throw a JsonException, which is not caught
            // here and reaches the caller.
            ApplyLicenseResponseJson? response = JsonSerializer.Deserialize<ApplyLicenseResponseJson>(response_json);

            // An explicit outcome wins over every fallback field below, including a failed status
            // code.
            if (response.Outcome != null)
            {
                return response.Outcome.Value;
            }
            // For example, {"status_code":404,"error":0,"success":true} gives HttpRequestFailed. A
            // missing status_code, or 200, moves on to the error checks.
            if (response.StatusCode != null && response.StatusCode != 200)
            {
                return ApplyLicenseOutcome.HttpRequestFailed;
            }
            if (response.Error == null)
            {
                return ApplyLicenseOutcome.UnexpectedError;
            }
            // For example, {"error":0,"success":false,"error_code":"no_license"} gives NoLicense.
            // If success is missing, this branch is skipped and the next one returns
            // UnexpectedError.
            if (response.Error == 0 && response.Success == false)
            {
                if (response.ErrorCode == null)
                {
                    return ApplyLicenseOutcome.UnexpectedError;
                }
                switch (response.ErrorCode)
                {
                    case "invalid_request":
                        return ApplyLicenseOutcome.InvalidRequest;
                    case "device_not_found":
                        return ApplyLicenseOutcome.DeviceNotFound;
                    case "registration_required":
                        return ApplyLicenseOutcome.RegistrationRequired;
                    case "not_eligible":
                        return ApplyLicenseOutcome.NotEligible;
                    case "no_license":
                        return ApplyLicenseOutcome.NoLicense;
                    case "license_in_use":
                        return ApplyLicenseOutcome.LicenseInUse;
                    case "license_not_found":
                        return ApplyLicenseOutcome.LicenseNotFound;
                    case "not_wps":
                        return ApplyLicenseOutcome.NotWps;
                    case "not_single_user":
                        return ApplyLicenseOutcome.NotSingleUser;
                    case "server_error":
                        return ApplyLicenseOutcome.ServerError;
                    default:
                        return ApplyLicenseOutcome.LicenseAssignmentFailed;
                }
            } else if(response.Error == 0)
    		{
                // When activated is false or missing, the device is queued rather than licensed,
                // which gives AwaitingActivate.
                if (response.Success == true)
                {
                    if (response.Activated == true)
                    {
                        return ApplyLicenseOutcome.Success;
                    } else
                    {
                        return ApplyLicenseOutcome.AwaitingActivate;
                    }
                } else
                {
                    return ApplyLicenseOutcome.UnexpectedError;
                }
            }
            else if (response.Error == 5060L)
            {
                // The agent's error number 5060 is the only nonzero legacy error mapped to a
                // specific outcome. Every other nonzero value falls to UnexpectedError.
                return ApplyLicenseOutcome.Timeout;
            }
            else
            {
                return ApplyLicenseOutcome.UnexpectedError;
            }
        }
    }
}
