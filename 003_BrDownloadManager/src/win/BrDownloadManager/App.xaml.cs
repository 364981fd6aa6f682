/*
 * Keeps the download manager to one instance per session. Before the main window loads, it adjusts
 * the DLL search order, runs the install and version check, and hooks logging for unhandled
 * exceptions. It then claims a named mutex; a second launch asks the running instance to come
 * forward and exits.
 */
using ValneMex;
using System;
using System.Windows;
using System.Windows.Threading;

namespace BrDownloadManager {
	public partial class App : Application
	{
		const string kMutexName = "Local\\0346DBE4-D40A-4052-B6CC-0EBA6D4963FF";
		private static System.Threading.Mutex mMutex;

		private void Application_DispatcherUnhandledException(object sender,
			DispatcherUnhandledExceptionEventArgs e)
		{
			Log.Exception("Unhandled exception on UI thread", e.Exception);
		}

		// Log unhandled exceptions that happen on thread in current domain
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) =>
			Log.Exception("Unhandled exception on thread in current domain", e.ExceptionObject);

		protected override void OnStartup(StartupEventArgs e)
		{
			Utils.RemoveCurrentDirFromDllSearchOrder();

			Utils.CheckInstallAndVersionAndEnabled(true);

			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			try
			{
				mMutex = new System.Threading.Mutex(false, kMutexName);
				// A zero timeout makes this check non-blocking. The static field keeps the mutex
				// owned for the life of the process.
				if (!mMutex.WaitOne(0, false))
				{
					Utils.SendBringToFront();
					Environment.Exit(0);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Mutex failed: " + ex);
			}
			base.OnStartup(e);
		}
	}
}
