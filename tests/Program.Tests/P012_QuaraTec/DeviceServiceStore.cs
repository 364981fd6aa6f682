using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ManageabilityLib;
using ValneMex;

namespace Program.Tests.P012_QuaraTec
{
    // The per-user device service as CppLibs sees it: a property store (Get/SetProperty* by property name, values as
    // the service passes them, bools as 0/1) plus answers of the other getters by method name. Installed for the
    // calling thread (CppLibs keeps it [ThreadStatic]).
    internal class DeviceServiceStore : RealProxy
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        private DeviceServiceStore() : base(typeof(IBrDeviceServicePerUser))
        {
        }

        public static DeviceServiceStore Install()
        {
            var store = new DeviceServiceStore();
            typeof(CppLibs).GetField("mLocalDS", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, store.GetTransparentProxy());
            return store;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            if (call.MethodName.StartsWith("SetProperty"))
            {
                Values[(string)args[0]] = args[1];
            }
            else
            {
                int last = args.Length - 1;
                string key = call.MethodName.StartsWith("GetProperty") ? (string)args[0] : call.MethodName;
                Type type = call.MethodBase.GetParameters()[last].ParameterType.GetElementType();
                args[last] = Values.TryGetValue(key, out object value) ? value : type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
