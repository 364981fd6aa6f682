// Stand-in for the Security Dashboard host program: creates the WPF application, registers the host
// services and every module info's components in Autofac, loads the modules, starts the services that
// wait for the host, and runs until Exit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Stylet;

namespace SecurityDashboard
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            IContainer container = null;
            var viewManager = new ViewManager(type => container != null && container.IsRegistered(type)
                ? container.Resolve(type)
                : Activator.CreateInstance(type));
            var windows = new HostWindows();
            var dashboard = new Dashboard(viewManager);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(dashboard).AsImplementedInterfaces();
            builder.RegisterInstance(windows).AsImplementedInterfaces();
            builder.RegisterInstance(viewManager).As<IViewManager>();
            foreach (var moduleInfo in new ModuleAssembly().ModuleInfos)
            {
                moduleInfo.RegisterComponents(builder);
            }

            container = builder.Build();
            List<IModule> modules = container.Resolve<IEnumerable<IModule>>().ToList();
            dashboard.SetModules(container, modules);
            foreach (var module in modules)
            {
                module.Load();
            }

            foreach (var service in container.Resolve<IEnumerable<IStartWhenHostReady>>())
            {
                service.Start();
            }

            app.Run();

            foreach (var module in modules)
            {
                module.Unload();
            }

            container.Dispose();
        }
    }
}
