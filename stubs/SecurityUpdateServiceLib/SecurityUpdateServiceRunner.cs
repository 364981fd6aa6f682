// Stands in for the maker's COM type library SecurityUpdateServiceLib: the job runner of the Security Update
// Service agent (CLSID 487FF8FD-09B9-4138-A5CA-984D69B35F17), which is not on this machine. 009's Job.Run creates
// it by that CLSID and passes a JSON job {"type", ...} to DoJob, reading back {"error", ...}. This runner has no
// management server behind it: it checks the job (kIllFormedJob 11 when it is not one), always refuses a licence
// job (success false, "no_license"), and answers any other job with kGenericError 1.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ValneMex;

namespace SecurityUpdateServiceLib
{
    public interface SecurityUpdateServiceRunner
    {
        string DoJob(int ctx, string msg, int timeoutMs);
    }

    [ComVisible(true), Guid("487FF8FD-09B9-4138-A5CA-984D69B35F17"), ClassInterface(ClassInterfaceType.None)]
    public class SecurityUpdateServiceRunnerClass : SecurityUpdateServiceRunner
    {
        private const long kJobTypeApplyLicense = 312;

        public string DoJob(int ctx, string msg, int timeoutMs)
        {
            object type = null;
            try
            {
                type = Value.Get(new JsonParser(msg).Parse() as Dictionary<string, object>, "type");
            }
            catch (FormatException)
            {
            }
            if (!(type is long))
            {
                return "{\"error\": 11}";
            }
            if ((long)type == kJobTypeApplyLicense)
            {
                return "{\"error\": 0, \"success\": false, \"error_code\": \"no_license\"}";
            }
            return "{\"error\": 1}";
        }
    }
}
