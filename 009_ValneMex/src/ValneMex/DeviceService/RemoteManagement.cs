using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ValneMex
{
    public struct Job
    {
        public enum Type {
            StatusWithForcedPolicy = 302
        }
        public Type type;
        public string message;

        public string ToJson() {
            Dictionary<string, object> data = new Dictionary<string, object> { { "type", (int)type }, { "message", message } };
            return JsonSerialiser.Serialise(data);
        }

        public Outcome Run(int timeout) {
            string jobPayload;
            try {
                jobPayload = ToJson();
            } catch (Exception e) {
                Log.Error($"Serialise job failed: {e}");
                return new Outcome() { error = 11 /* kIllFormedJob */ };
            }
            Log.Debug($"Sending job to BRM: {jobPayload}");
            string result;
            try {
                Guid guid = new Guid("487FF8FD-09B9-4138-A5CA-984D69B35F17");
                SecurityUpdateServiceLib.SecurityUpdateServiceRunner runner = SecurityUpdateServiceLib.Runner.Create(
                    () => (SecurityUpdateServiceLib.SecurityUpdateServiceRunner)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid)), m => Log.Warn(m));
              
                result = runner.DoJob(/* context */ 0, /* message */ jobPayload, /* timeout ms */ timeout);
            } catch (Exception e) {
                Log.Error($"COM call to RemoteManagement failed: {e}");
                return new Outcome() { error = 1 /* kGenericError */ };
            }
            Log.Debug($"Job outcome: {result}");
            Outcome outcome;
            try {
                outcome = Outcome.FromJson(result);
            } catch (Exception e) {
                Log.Error($"Parse outcome from RemoteManagement failed: {e}");
                return new Outcome() { error = 10 /* kMalformedAction */ };
            }
            return outcome;
        }
    }

    public struct Outcome
    {
        public int error;

        public static Outcome FromJson(string json) {
            Dictionary<string, object> outcomeDict = (Dictionary<string, object>)(new JsonParser(json)).Parse();
            return new Outcome() { error = checked((int)(long)outcomeDict["error"]) };
        }
    }
}
