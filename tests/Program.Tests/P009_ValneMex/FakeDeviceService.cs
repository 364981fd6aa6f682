using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ManageabilityLib;
using ValneMex;

namespace Program.Tests.P009_ValneMex
{
    // The per-user device service as CppLibs sees it, answering from a table: "Method" or "Method:name" -> the
    // value of the out parameter (default when absent). Installed for the calling thread (CppLibs keeps it
    // [ThreadStatic]).
    internal class FakeDeviceService : RealProxy
    {
        private readonly Dictionary<string, object> mAnswers;

        private FakeDeviceService(Dictionary<string, object> answers) : base(typeof(IBrDeviceServicePerUser))
        {
            mAnswers = answers;
        }

        public static void Install(Dictionary<string, object> answers = null)
        {
            var proxy = new FakeDeviceService(answers ?? new Dictionary<string, object>()).GetTransparentProxy();
            typeof(CppLibs).GetField("mLocalDS", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, proxy);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            ParameterInfo[] parameters = call.MethodBase.GetParameters();
            string key = args.Length > 1 && args[0] is string name ? call.MethodName + ":" + name : call.MethodName;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                {
                    Type type = parameters[i].ParameterType.GetElementType();
                    args[i] = mAnswers.TryGetValue(key, out object value) ? value : type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
