// Stand-in for the Security Dashboard host program: creates the WPF application, registers the host
// services and every module info's components in Autofac, loads the modules and starts the services that
// wait for the host once the application runs, answers toast clicks, and runs until Exit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;
using Microsoft.Toolkit.Uwp.Notifications;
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
            // The modules take the UI thread's TaskScheduler: load and start them once the application runs.
            app.Startup += (_, _) =>
            {
                foreach (var module in modules)
                {
                    module.Load();
                }

                foreach (var service in container.Resolve<IEnumerable<IStartWhenHostReady>>())
                {
                    service.Start();
                }
            };

            // A toast's click or button comes back to the program that showed it.
            ToastNotificationManagerCompat.OnActivated += e =>
            {
                var args = ToastArguments.Parse(e.Argument);
                args.TryGetValue(WindowsNotification.kToastAction, out string action);
                if (action == WindowsNotification.kActionOpenConsole)
                {
                    dashboard.ShowConsoleWindowPage(ConsoleWindowPage.Home);
                }
                else if (action == WindowsNotification.kActionOpenURL)
                {
                    dashboard.OpenUrl(new Uri(args[WindowsNotification.kURL]));
                }
            };

            app.Run();

            foreach (var module in modules)
            {
                module.Unload();
            }

            container.Dispose();
        }
    }
}
