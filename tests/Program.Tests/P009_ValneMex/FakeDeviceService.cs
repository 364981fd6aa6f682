using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ManageabilityLib;
using ValneMex;

namespace Program.Tests.P009_ValneMex
{
    // The per-user device service as CppLibs sees it: a property store (Get/SetProperty* by property name, bools as
    // 0/1) plus the answers of the other methods by method name (the value of every out parameter; default when
    // absent). Installed for the calling thread (CppLibs keeps it [ThreadStatic]).
    internal class FakeDeviceService : RealProxy
    {
        public readonly Dictionary<string, object> Values;

        private FakeDeviceService(Dictionary<string, object> values) : base(typeof(IBrDeviceServicePerUser))
        {
            Values = values;
        }

        public static FakeDeviceService Install(Dictionary<string, object> values = null)
        {
            var fake = new FakeDeviceService(values ?? new Dictionary<string, object>());
            typeof(CppLibs).GetField("mLocalDS", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, fake.GetTransparentProxy());
            return fake;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            if (call.MethodName.StartsWith("SetProperty"))
            {
                Values[(string)args[0]] = args[1];
            }
            string key = call.MethodName.StartsWith("GetProperty") ? (string)args[0] : call.MethodName;
            ParameterInfo[] parameters = call.MethodBase.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                {
                    Type type = parameters[i].ParameterType.GetElementType();
                    args[i] = Values.TryGetValue(key, out object value) ? value : type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
