// Stands in for the maker's COM type library SecurityUpdateServiceLib: the job runner of the Security Update
// Service agent (CLSID 487FF8FD-09B9-4138-A5CA-984D69B35F17), which is not on this machine. 009's Job.Run creates
// the agent's class by that CLSID through Runner.Create, which hands out this runner only where COM cannot create
// that class, and passes a JSON job {"type", ...} to DoJob, reading back {"error", ...}. This runner has no
// management server behind it: it checks the job (kIllFormedJob 11 when it is not one) and answers any job with
// kGenericError 1.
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

    public class SecurityUpdateServiceRunnerClass : SecurityUpdateServiceRunner
    {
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
            return "{\"error\": 1}";
        }
    }

    // The caller passes its own creation of the agent's COM class; where that class is not registered (or there is
    // no COM), the answer is a SecurityUpdateServiceRunnerClass and a line goes to the log.
    public static class Runner
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public static SecurityUpdateServiceRunner Create(Func<SecurityUpdateServiceRunner> native, Action<string> log)
        {
            try { return native(); }
            catch (Exception e) when (e is PlatformNotSupportedException || (e as COMException)?.ErrorCode == REGDB_E_CLASSNOTREG)
            {
                log("The Security Update Service runner cannot be created (" + e.GetType().Name + "): using its stand-in");
                return new SecurityUpdateServiceRunnerClass();
            }
        }
    }
}
