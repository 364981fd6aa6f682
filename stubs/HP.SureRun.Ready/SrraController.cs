// Stand-in for the maker's SureRun library HP.SureRun.Ready (SrraController, the client of the HP Sure Run
// monitor), with only the members SureRunRegister calls. It keeps the monitor's watch list itself: one line
// "guid<TAB>state<TAB>manifest" per registered item in items.txt under the directory named by the environment
// variable SURERUN_READY_STORE (default: LocalApplicationData\HP.SureRun.Ready). The .hpsign file must exist;
// its signature is not verified (the maker's keys are not here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HP.SureRun.Ready
{
    public class SrraController
    {
        public enum Result
        {
            PSErrNone = 0,
            PSErrUnknown,
            PSErrManifestNotFound,
            PSErrSignatureNotFound,
            PSErrItemNotFound
        }

        public enum MonitorState
        {
            Inactive,
            Active
        }

        private readonly Guid itemGuid;

        public SrraController(Guid itemGuid, string server)
        {
            this.itemGuid = itemGuid;
        }

        private static string StorePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SURERUN_READY_STORE");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HP.SureRun.Ready");
                }
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "items.txt");
            }
        }

        private static Dictionary<Guid, string[]> Load()
        {
            if (!File.Exists(StorePath))
            {
                return new Dictionary<Guid, string[]>();
            }
            return File.ReadAllLines(StorePath).Select(l => l.Split('\t')).ToDictionary(f => Guid.Parse(f[0]));
        }

        private static void Save(Dictionary<Guid, string[]> items)
        {
            File.WriteAllLines(StorePath, items.Values.Select(f => string.Join("\t", f)));
        }

        public Result Install(string manifestPath, string signaturePath, MonitorState state)
        {
            if (!File.Exists(manifestPath))
            {
                return Result.PSErrManifestNotFound;
            }
            if (!File.Exists(signaturePath))
            {
                return Result.PSErrSignatureNotFound;
            }
            var items = Load();
            items[itemGuid] = new[] { itemGuid.ToString(), state.ToString(), Path.GetFullPath(manifestPath) };
            Save(items);
            return Result.PSErrNone;
        }

        public Result StopMonitoring()
        {
            var items = Load();
            if (!items.ContainsKey(itemGuid))
            {
                return Result.PSErrItemNotFound;
            }
            items[itemGuid][1] = MonitorState.Inactive.ToString();
            Save(items);
            return Result.PSErrNone;
        }

        public Result Uninstall()
        {
            var items = Load();
            if (!items.Remove(itemGuid))
            {
                return Result.PSErrItemNotFound;
            }
            Save(items);
            return Result.PSErrNone;
        }

        public void ConvertResultToString(Result result, ref string text)
        {
            switch (result)
            {
                case Result.PSErrNone: text = "success"; break;
                case Result.PSErrManifestNotFound: text = "manifest file not found"; break;
                case Result.PSErrSignatureNotFound: text = "manifest signature (.hpsign) file not found"; break;
                case Result.PSErrItemNotFound: text = "item " + itemGuid + " is not registered"; break;
                default: text = "unknown error"; break;
            }
        }
    }
}
