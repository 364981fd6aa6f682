/*
 * Parses an operation keyword and a manifest path from the command line, loads the manifest to get
 * its item GUID, and continues only if the parent process is msiexec (native or x86), the
 * manifest's service or its companion client. It then uses SrraController to install inactive,
 * install active, stop monitoring, or stop and uninstall, and reports the outcome on standard
 * error. Early exits use codes -1 (syntax), 2 (manifest without GUID) and 1 (wrong parent);
 * otherwise the exit code is the numeric controller result.
 */
using HP.SureRun.Ready;
using System;
using System.IO;

class Program
{
    /// <summary>
    /// This app runs SRRA with administrator privileges to register or unregister an app at the given path
    /// (assumed never to move) with the system's SureRun monitor.
    /// </summary>
    static void Main(string[] args)
    {
        var op = "";
        var manifest_path = "";
        var mp7_path = "";
        // Any argument count other than two leaves op empty, which maps to Invalid and ends in the
        // syntax message.
        if (args.Length == 2)
        {
            op = args[0];
            manifest_path = args[1];
            // The signature file sits beside the manifest, so "C:\app\manifest.xml" pairs with
            // "C:\app\manifest.xml.hpsign".
            mp7_path = manifest_path + ".hpsign";
        }
        var operation =
            op == "installing" ? Operation.Installing :
            op == "activating" ? Operation.Activating :
            op == "deactivating" ? Operation.Deactivating :
            op == "uninstalling" ? Operation.Uninstalling :
            Operation.Invalid;
        if (operation == Operation.Invalid || manifest_path == "")
        {
            Console.Error.WriteLine("Syntax: SureRunRegister (installing|activating|deactivating|uninstalling) <manifest_path>");
            Environment.ExitCode = -1;
            return;
        }

        var man = new Manifest(manifest_path);
        if (man.ItemGuid == null)
        {
            Console.Error.WriteLine("Invalid manifest");
            Environment.ExitCode = 2;
            return;
        }
        var guid = new Guid(man.ItemGuid);

        // We're using parent checking as a security measure because we know the parent should be the MSI installer
        // or the monitored service.
        var systemX86Path = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
        var possibleMsiexecPath = Path.GetFullPath(Path.Combine(Environment.SystemDirectory, "msiexec.exe"));
        var x86Msiexec = Path.GetFullPath(Path.Combine(systemX86Path, "msiexec.exe"));
        // A manifest with no ServicePath, or one outside this tool's base directory, falls back to
        // the system msiexec path, so only installer parents remain acceptable.
        var serverPath = man.ServicePath ?? possibleMsiexecPath;
        // The manifest is the caller's own: its service counts only inside this tool's installed folder.
        if (!serverPath.StartsWith(AppDomain.CurrentDomain.BaseDirectory, StringComparison.InvariantCultureIgnoreCase))
        {
            serverPath = possibleMsiexecPath;
        }
        // When the service path holds no "BemSvc.exe", the client path equals the server path and
        // adds no extra allowed parent.
        var clientPath = serverPath.Replace("BemSvc.exe", "BrService.exe");
        var parentPath = Processes.GetParentProcessPath();
        // GetFullPath rejects an empty string, so an unknown parent stays empty, matches none of
        // the paths below and is refused.
        var invokerPath = parentPath == "" ? "" : Path.GetFullPath(parentPath);
        if (!(invokerPath.Equals(possibleMsiexecPath, StringComparison.InvariantCultureIgnoreCase)
            || invokerPath.Equals(x86Msiexec, StringComparison.InvariantCultureIgnoreCase)
            || invokerPath.Equals(serverPath, StringComparison.InvariantCultureIgnoreCase)
            || invokerPath.Equals(clientPath, StringComparison.InvariantCultureIgnoreCase)))
        {
            Console.Error.WriteLine("Must be run as System at install time");
            Environment.ExitCode = 1;
            return;
        }

        SrraController srra = new SrraController(guid, null);
        SrraController.Result result = SrraController.Result.PSErrUnknown;
        switch (operation)
        {
            case Operation.Installing:
                result = srra.Install(manifest_path, mp7_path, SrraController.MonitorState.Inactive);
                break;
            case Operation.Activating:
                result = srra.Install(manifest_path, mp7_path, SrraController.MonitorState.Active);
                break;
            case Operation.Deactivating:
                result = srra.StopMonitoring();
                break;
            case Operation.Uninstalling:
                // Its result is discarded; only the uninstall outcome decides the exit code.
                srra.StopMonitoring();
                result = srra.Uninstall();
                break;
        }

        if (result == SrraController.Result.PSErrNone)
        {
            Console.Error.WriteLine("Succeeded " + operation.ToString());
        }
        else
        {
            var why = "";
            srra.ConvertResultToString(result, ref why);
            Console.Error.WriteLine("Failed " + operation.ToString() + " with result " + result.ToString() + ": " + why);
        }

        Environment.ExitCode = (int)result;
    }

    private enum Operation
    {
        Invalid,
        Installing,
        Activating,
        Deactivating,
        Uninstalling
    }
}
