using ValneMex;
using System;
using System.Windows;

namespace BellaLia
{
	/// <summary>
	/// The start of BellaLia.exe (010 spawns servers\BellaLia.exe with no arguments): the start-up checks of
	/// the other desktop programs, the status monitor policy, one instance, then the main window.
	/// </summary>
	public class App : Application
	{
		const string kMutexName = "Local\\BellaLia-StatusMonitor";
		private static System.Threading.Mutex mMutex;

		[STAThread]
		public static void Main ()
		{
			new App ().Run ();
		}

		protected override void OnStartup (StartupEventArgs e)
		{
			Utils.RemoveCurrentDirFromDllSearchOrder ();

			Utils.CheckInstallAndVersionAndEnabled (true);

			if (!CppLibs.AllowStatusMonitor ())
			{
				Log.Warn ("Status monitor is not allowed - terminating");
				MessageBox.Show (BellaLia.Properties.Resources.StatusMonitorDisallowedMsg, BellaLia.Properties.Resources.WindowTitle,
					MessageBoxButton.OK, MessageBoxImage.Warning);
				Environment.Exit (0);
			}

			DispatcherUnhandledException += (sender, args) => Log.Exception ("Unhandled exception on UI thread", args.Exception);
			AppDomain.CurrentDomain.UnhandledException += (sender, args) => Log.Exception ("Unhandled exception on thread in current domain", args.ExceptionObject);
			try
			{
				mMutex = new System.Threading.Mutex (false, kMutexName);
				if (!mMutex.WaitOne (0, false))
				{
					Utils.SendBringToFront ();
					Environment.Exit (0);
				}
			}
			catch (Exception ex)
			{
				Log.Error ("Mutex failed: " + ex);
			}
			base.OnStartup (e);
			new BellaLia_MainWindow ().Show ();
		}
	}
}
