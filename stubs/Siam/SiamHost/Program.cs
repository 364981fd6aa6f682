// Stand-in for the provider host (the WMI provider host that loads the SIAM providers), doing its part and no more:
// it binds SW_ManagedSureClickService as WMI does (its [ManagementBind] constructor) and passes the XML document of
// its command line to the static get, put or exec; or binds SW_ManagedSureClickUser for a session id (the
// [ManagementBind] Instance(SessionID)) and calls its get. It prints the XML answer and exits with the call's result.
//   SiamHost (get|put|exec) <xml>
//   SiamHost user <sessionId> <xml>
using System;
using com.hp.provider.sureclick;

namespace SiamHost
{
    public static class Program
    {
        public delegate int Call(string xmlDocument, out string xmlResponse);

        public static int Main(string[] args)
        {
            Call call = null;
            if (args.Length == 2 && (args[0] == "get" || args[0] == "put" || args[0] == "exec"))
            {
                new SW_ManagedSureClickService();
                call = args[0] == "get" ? SW_ManagedSureClickService.get : args[0] == "put" ? (Call)SW_ManagedSureClickService.put : SW_ManagedSureClickService.exec;
            }
            else if (args.Length == 3 && args[0] == "user" && int.TryParse(args[1], out int sessionId))
            {
                call = SW_ManagedSureClickUser.Instance(sessionId).get;
            }
            if (call == null)
            {
                Console.Error.WriteLine("usage: SiamHost (get|put|exec) <xml> | SiamHost user <sessionId> <xml>");
                return -1;
            }
            int result = call(args[args.Length - 1], out string xmlResponse);
            Console.WriteLine(xmlResponse);
            return result;
        }
    }
}
