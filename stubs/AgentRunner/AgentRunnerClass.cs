// Stands in for the maker's COM agent runner (the Security Update Service agent's IAgentRunner coclass, whose CLSID
// is not in the tree), compiled into part 010 where License/AgentInterface.cs creates it. The agent takes a JSON job
// {"type", ...} and answers {"error", "success", "error_code", ...}. No licence server is behind this one: it checks
// the job (kIllFormedJob 11 when it is not one), answers an apply-licence job (312) without a key "invalid_request"
// and with a key "no_license" (it never applies a licence), and any other job kGenericError 1.
using System.Text.Json;

namespace IXVEVO.SecurityDashboard.KryptonModules.License
{
    public class AgentRunnerClass : IAgentRunner
    {
        private const int kJobTypeApplyLicense = 312;

        public string DoJob(int startOnly, string jobJson, long timeout)
        {
            JsonElement job;
            try
            {
                job = JsonDocument.Parse(jobJson ?? "").RootElement;
            }
            catch (JsonException)
            {
                return "{\"error\": 11}";
            }
            if (job.ValueKind != JsonValueKind.Object || !job.TryGetProperty("type", out var type)
                || type.ValueKind != JsonValueKind.Number || !type.TryGetInt32(out var jobType))
            {
                return "{\"error\": 11}";
            }
            if (jobType != kJobTypeApplyLicense)
            {
                return "{\"error\": 1}";
            }
            var hasKey = job.TryGetProperty("license_number", out var key) && key.ValueKind == JsonValueKind.String && key.GetString().Trim() != "";
            return "{\"error\": 0, \"success\": false, \"error_code\": \"" + (hasKey ? "no_license" : "invalid_request") + "\"}";
        }
    }
}
