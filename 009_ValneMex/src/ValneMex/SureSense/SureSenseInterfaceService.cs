using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

using SureSenseLib;

namespace ValneMex
{
	public class ScheduledScanInfo
	{
		public bool Editable { get; set; }
		public bool Enabled { get; set; }
		public bool DailyNotWeekly { get; set; }
		public bool ReducedSpeed { get; set; }
		public bool PluggedInOnly { get; set; }
		// Minutes past midnight
		public int Time { get; set; }
		// Day bit mask: 1 = Sunday ... 64 = Saturday
		public int Day { get; set; }
	}

	public class DriveInsertionScanSettings
	{
		public bool Enabled { get; set; }
		public bool AutoScan { get; set; }
	}

	public class VolumeScanInformation
	{
		public int ID { get; set; }
		public string ScanPath { get; set; }
		public bool Scanning { get; set; }

		public override bool Equals(object obj) => obj is VolumeScanInformation v && v.ID == ID && v.ScanPath == ScanPath && v.Scanning == Scanning;
		public override int GetHashCode() => ID;
	}

	public class QuarantineItem
	{
		// FILETIME (UTC)
		public long Timestamp { get; set; }
		public string Path { get; set; }
		public string Hash { get; set; }
	}

	public class BehaviouralProtectionItem
	{
		// FILETIME (UTC)
		public long Timestamp { get; set; }
		public bool UserWasProtected { get; set; }
		public List<ProcessInfo> Processes { get; set; }
	}

	// Client of the Sure Sense service (ISureSenseInterface from SoldaTo.dll): state, statistics, lists, actions and
	// settings; its callbacks come back through ISureSenseInterfaceSink as events.
	public class SureSenseInterfaceService : IDisposable, ISureSenseInterfaceSink
	{
		public class FileQuarantineArgs : EventArgs
		{
			public string Path { get; set; }
		}
		public class BehaviouralProtectionArgs : EventArgs
		{
			public bool NeedReboot { get; set; }
		}
		public class DriveInsertionScanArgs : EventArgs
		{
			public string ScanPath { get; set; }
			public string VolumeName { get; set; }
			public int ScanID { get; set; }
			public bool ShowPopUp { get; set; }
		}
		public class DriveInsertionScanCompleteArgs : EventArgs
		{
			public string ScanPath { get; set; }
			public string VolumeName { get; set; }
			public int ScanID { get; set; }
		}
		public class OnDemandScanCompletedArgs : EventArgs
		{
			public SureSenseOnDemandScanType ScanType { get; set; }
			public int NumScannedItems { get; set; }
			public bool HasInfectedItems { get; set; }
		}

		public event EventHandler OnServiceReady;
		public event EventHandler<FileQuarantineArgs> OnFileQuarantined;
		public event EventHandler<BehaviouralProtectionArgs> OnBehaviouralProtection;
		public event EventHandler<FileQuarantineArgs> OnFileDeletedFromQuarantine;
		public event EventHandler<FileQuarantineArgs> OnFileRestoredFromQuarantine;
		public event EventHandler<DriveInsertionScanArgs> OnDriveInserted;
		public event EventHandler<DriveInsertionScanCompleteArgs> OnDriveInsertionScanComplete;
		public event EventHandler OnSignaturesUpdated;
		public event EventHandler<OnDemandScanCompletedArgs> OnOnDemandScanCompleted;

		// Scheduled scan frequency values of Get/SetScheduledScan
		private const int kFrequencyDaily = 0;
		private const int kFrequencyWeekly = 1;
		private const int kFetchRetryInterval = 10000;

		private readonly SureSenseInterfaceServiceFetcher mFetcher;
		private volatile ISureSenseInterface mService;
		private string mToken;
		private bool mStopped = false;
		private readonly ManualResetEvent mStopEvent = new ManualResetEvent(false);

		public SureSenseInterfaceService()
		{
			mFetcher = new SureSenseInterfaceServiceFetcher(ServiceReady);
		}

		public void Dispose()
		{
			StopAll();
		}

		public bool Fetch()
		{
			return mFetcher.FetchSureSenseService();
		}

		// Sure Sense may come up later than its clients: keep trying until it answers or StopAll
		public void BeginFetch()
		{
			new Thread(() =>
			{
				while (!Fetch() && !IsReady() && !mStopEvent.WaitOne(kFetchRetryInterval))
				{
				}
			})
			{
				IsBackground = true,
			}.Start();
		}

		public void StopAll()
		{
			lock (this)
			{
				if (mStopped)
				{
					return;
				}
				mStopped = true;
				mStopEvent.Set();
				if (mToken != null)
				{
					Call(s => s.UnRegister(mToken));
				}
			}
		}

		// Called by the fetcher when it has got the service
		private void ServiceReady(ISureSenseInterface service)
		{
			lock (this)
			{
				if (mStopped)
				{
					return;
				}
				mService = service;
				Call(s =>
				{
					s.GetClientVersion(out string version);
					Log.Info("Sure Sense client version " + version);
					s.Register(this, out mToken);
				});
			}
			OnServiceReady?.Invoke(this, EventArgs.Empty);
		}

		// One call on the service: the fallback when it is not fetched or the call fails
		private T Get<T>(Func<ISureSenseInterface, T> get, T fallback = default, [CallerMemberName] string method = "")
		{
			ISureSenseInterface service = mService;
			if (service == null)
			{
				return fallback;
			}
			try
			{
				return get(service);
			}
			catch (Exception e)
			{
				Log.Error("Sure Sense call failed: " + e.Message, method: method);
				return fallback;
			}
		}

		private bool Call(Action<ISureSenseInterface> call, [CallerMemberName] string method = "")
		{
			return Get(s => { call(s); return true; }, false, method);
		}

		// Copies out a COM-allocated array of structures, then frees it and the strings in it
		private static List<T> ReadList<T>(IntPtr array, int length)
		{
			var list = new List<T>();
			if (array == IntPtr.Zero)
			{
				return list;
			}
			int size = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < length; i++)
			{
				IntPtr item = new IntPtr(array.ToInt64() + size * i);
				list.Add((T)Marshal.PtrToStructure(item, typeof(T)));
				Marshal.DestroyStructure(item, typeof(T));
			}
			Helpers.FreePtr(array);
			return list;
		}

		private static List<RestoredData> GetRestoredList(ISureSenseInterface s)
		{
			s.GetRestoredList(out RestoredList list);
			return ReadList<RestoredData>(list.RestoredItem, list.Length);
		}

		private static string FileTimeString(long fileTime)
		{
			return fileTime > 0 ? Helpers.DateTimeUserString(DateTime.FromFileTimeUtc(fileTime)) : "";
		}

		// State

		public bool IsReady() => mService != null;
		public bool IsLicensed() => Get(s => { s.IsLicensed(out int v); return v != 0; });
		public bool IsEnabled() => Get(s => { s.IsProtectionEnabled(out int v); return v != 0; });
		public bool IsErrorState() => Get(s => { s.IsErrorState(out int v); return v != 0; });
		public bool IsRebootRequiredForCleanup() => Get(s => { s.IsRebootRequiredForCleanup(out int v); return v != 0; });
		public bool HasDatabase() => Get(s => { s.HasDatabase(out int v); return v != 0; });
		public bool IsUpdateInProgress() => Get(s => { s.IsUpdateInProgress(out int v); return v != 0; });
		public bool FailedToDownloadDatabase() => Get(s => { s.FailedToDownloadDatabase(out int v); return v != 0; });
		public bool HasFullScanCompleted() => Get(s => { s.GetFullScanEndTime(out long t); return t > 0; });
		public bool IsFullScanInProgress() => Get(s => { s.IsFullScanRunning(out int v); return v != 0; });
		public bool IsBehaviouralProtectionLicensed() => Get(s => { s.IsBehaviouralProtectionLicensed(out int v); return v != 0; });
		public bool IsBehaviouralProtectionEnabled() => Get(s => { s.IsBehaviouralProtectionEnabled(out int v); return v != 0; });
		public bool IncompatibleProductsInstalled() => Get(s => { s.IncompatibleProductsInstalled(out int v); return v != 0; });
		// Incompatible products are installed and Sure Sense has not been told to run alongside them
		public bool DisabledForIncompatibleProducts() => Get(s =>
		{
			s.IncompatibleProductsInstalled(out int incompatible);
			s.GetOverrideIncompatibleProducts(out int overridden);
			return incompatible != 0 && overridden == 0;
		});
		public bool DisabledForCriticalIncompatibleProducts() => Get(s => { s.CriticalIncompatibleProductsInstalled(out int v); return v != 0; });

		// Statistics (times are FILETIMEs, the scan duration in the same 100 ns units)

		public long TotalFilesScanned() => Get(s => { s.GetFileScannedCount(out long v); return v; });
		public long FullScanFilesScanned() => Get(s => { s.GetFullScanFileScannedCount(out long v); return v; });
		public string FullScanDuration() => Get(s => { s.GetFullScanDuration(out long v); return Helpers.TimeSpanUserString(TimeSpan.FromTicks(v)); }, "");
		public string LastFullScanTime() => Get(s => { s.GetFullScanEndTime(out long t); return FileTimeString(t); }, "");
		public string LastUpdateTime() => Get(s => { s.LastUpdateTime(out long t); return FileTimeString(t); }, "");

		// Settings and lists

		public ScheduledScanInfo GetScheduledScanInfo() => Get(s =>
		{
			s.GetScheduledScan(out int editable, out int enabled, out int frequency, out int time, out uint day, out int reducedSpeed, out int pluggedInOnly);
			return new ScheduledScanInfo
			{
				Editable = editable != 0,
				Enabled = enabled != 0,
				DailyNotWeekly = frequency == kFrequencyDaily,
				ReducedSpeed = reducedSpeed != 0,
				PluggedInOnly = pluggedInOnly != 0,
				Time = time,
				Day = (int)day,
			};
		});

		public DriveInsertionScanSettings GetDriveInsertionScanSettings() => Get(s =>
		{
			s.GetDriveInsertionScanSettings(out int enabled, out int autoScan);
			return new DriveInsertionScanSettings { Enabled = enabled != 0, AutoScan = autoScan != 0 };
		});

		public List<VolumeScanInformation> GetDriveInsertionScanInfo() => Get(s =>
		{
			s.GetDriveInsertionScanInfo(out VolumeScanInfoList list);
			return ReadList<VolumeScanInfo>(list.Info, list.Length)
				.Select(v => new VolumeScanInformation { ID = v.ID, ScanPath = v.ScanPath, Scanning = v.Scanning != 0 }).ToList();
		}, new List<VolumeScanInformation>());

		public string[] GetStringListProperty(SureSenseProperty property) => Get(s =>
		{
			ExclusionList exclusions;
			switch (property)
			{
				case SureSenseProperty.ExcludedPaths:
					s.GetPathExclusionList(out exclusions);
					break;
				case SureSenseProperty.ExcludedProcesses:
					s.GetProcessExclusionList(out exclusions);
					break;
				case SureSenseProperty.RestoredFiles:
					return GetRestoredList(s).Select(r => r.Path).ToArray();
				default:
					Log.Error("Not a string list property: " + property);
					return new string[0];
			}
			return ReadList<ExclusionData>(exclusions.Exclusion, exclusions.Length).Select(e => e.Path).ToArray();
		}, new string[0]);

		public List<QuarantineItem> GetQuarantineInfo() => Get(s =>
		{
			s.GetQuarantineList(out QuarantineList list);
			return ReadList<QuarantineData>(list.QuarantineInfo, list.Length)
				.Select(q => new QuarantineItem { Timestamp = q.Timestamp, Path = q.FilePath, Hash = q.FileHash }).ToList();
		}, new List<QuarantineItem>());

		public List<BehaviouralProtectionItem> GetBehaviouralProtectionInfo() => Get(s =>
		{
			s.GetBehaviouralProtectionList(out ProtectionList list);
			return ReadList<ProtectionData>(list.ProtectionInfo, list.Length).Select(p => new BehaviouralProtectionItem
			{
				Timestamp = p.Timestamp,
				UserWasProtected = p.UserWasProtected != 0,
				Processes = ReadList<ProcessData>(p.Processes, p.ProcessesLength)
					.Select(d => new ProcessInfo { ProcessName = d.Name, IsCulprit = d.IsCulprit != 0 }).ToList(),
			}).ToList();
		}, new List<BehaviouralProtectionItem>());

		// Actions

		// The user's decision on the upgraded Sure Sense licence terms, for the device service to apply (a rejection
		// removes Sure Sense); the ISureSenseInterface has no call for it
		public void SetLicenseResult(bool accepted)
		{
			CppLibs.SetProperty("SureSense.EulaAccepted", accepted, CppLibs.PropertyType.SystemConfig);
			CppLibs.SetProperty("SureSense.EulaDecisionRequired", false, CppLibs.PropertyType.SystemConfig);
		}

		// Enabling while overridable incompatible products are installed means running alongside them
		public bool EnableProtection() => Call(s =>
		{
			s.IncompatibleProductsInstalled(out int incompatible);
			if (incompatible != 0)
			{
				s.OverrideIncompatibleProducts(1);
			}
			s.EnableProtection();
		});
		public bool DisableProtection(string reason) => Call(s => s.DisableProtection(reason));
		public bool StartUpdate() => Call(s => s.DownloadUpdateDatabase());
		public bool StartFullScan() => Call(s => s.TriggerFullScan());
		public bool StopFullScan() => Call(s => s.StopFullScan());
		public bool LaunchInsertionScan(int scanId) => Call(s => s.LaunchInsertionScan(scanId));
		public bool CancelInsertionScan(int scanId) => Call(s => s.CancelInsertionScan(scanId));
		public bool CancelAllInsertionScans() => Call(s => s.CancelAllInsertionScans());
		public bool DeleteQuarantinedFile(string hash, string path) => Call(s => s.DeleteFileFromQuarantine(hash, path));
		// A quarantined file is restored by allowing its hash ...
		public bool RestoreQuarantinedFile(string hash) => Call(s => s.AddHashToAllowList(hash));
		// ... and a restored file goes back to quarantine when its hash is no longer allowed
		public bool QuarantinedRestoredFile(string path) => Get(s =>
		{
			RestoredData restored = GetRestoredList(s).FirstOrDefault(r => r.Path == path);
			if (restored.Hash == null)
			{
				Log.Warn("Not a restored file: " + path);
				return false;
			}
			s.DeleteHashFromAllowList(restored.Hash);
			return true;
		});

		public bool EnableBehaviouralProtection(bool enable) => Call(s => s.SetBehaviouralProtectionEnabled(Helpers.BoolToIntBool(enable)));
		public bool EnableScheduledScan(bool enable) => Call(s => s.SetScheduledScanEnabled(Helpers.BoolToIntBool(enable)));
		public bool SetScheduledScanDailyNotWeekly(bool daily) => Call(s => s.SetScheduledScanFrequency(daily ? kFrequencyDaily : kFrequencyWeekly));
		public bool SetScheduledScanTime(int minutes) => Call(s => s.SetScheduledScanTime(minutes));
		public bool SetScheduledScanDay(int dayMask) => Call(s => s.SetScheduledScanDay((uint)dayMask));
		public bool SetScheduledScanReducedSpeed(bool enable) => Call(s => s.SetScheduledScanReducedSpeed(Helpers.BoolToIntBool(enable)));
		public bool SetScheduledScanPluggedInOnly(bool enable) => Call(s => s.SetScheduledScanPluggedInOnly(Helpers.BoolToIntBool(enable)));
		public bool EnableDriveInsertionScan(bool enable) => Call(s => s.SetDriveInsertionScanEnabled(Helpers.BoolToIntBool(enable)));
		public bool SetDriveInsertionAutoScan(bool enable) => Call(s => s.SetDriveInsertionScanAutoScanEnabled(Helpers.BoolToIntBool(enable)));
		public bool AddFolderExclusion(string path) => Call(s => s.AddStaticPathExclusion(path));
		public bool RemoveFolderExclusion(string path) => Call(s => s.RemoveStaticPathExclusion(path));
		public bool AddProcessExclusion(string path) => Call(s => s.AddStaticProcessExclusion(path));
		public bool RemoveProcessExclusion(string path) => Call(s => s.RemoveStaticProcessExclusion(path));

		// Sure Sense callbacks

		void ISureSenseInterfaceSink.OnFileQuarantined(string path) => OnFileQuarantined?.Invoke(this, new FileQuarantineArgs { Path = path });
		void ISureSenseInterfaceSink.OnBehaviouralProtection(int needReboot) => OnBehaviouralProtection?.Invoke(this, new BehaviouralProtectionArgs { NeedReboot = needReboot != 0 });
		void ISureSenseInterfaceSink.OnFileDeletedFromQuarantine(string path) => OnFileDeletedFromQuarantine?.Invoke(this, new FileQuarantineArgs { Path = path });
		void ISureSenseInterfaceSink.OnFileRestoredFromQuarantine(string path) => OnFileRestoredFromQuarantine?.Invoke(this, new FileQuarantineArgs { Path = path });
		void ISureSenseInterfaceSink.OnDriveInserted(string scanPath, string volumeName, int scanId, int showPopUp) =>
			OnDriveInserted?.Invoke(this, new DriveInsertionScanArgs { ScanPath = scanPath, VolumeName = volumeName, ScanID = scanId, ShowPopUp = showPopUp != 0 });
		void ISureSenseInterfaceSink.OnDriveInsertionScanComplete(string scanPath, string volumeName, int scanId) =>
			OnDriveInsertionScanComplete?.Invoke(this, new DriveInsertionScanCompleteArgs { ScanPath = scanPath, VolumeName = volumeName, ScanID = scanId });
		void ISureSenseInterfaceSink.OnSignaturesUpdated() => OnSignaturesUpdated?.Invoke(this, EventArgs.Empty);
		void ISureSenseInterfaceSink.OnOnDemandScanCompleted(int scanType, int numScannedItems, int hasInfectedItems) =>
			OnOnDemandScanCompleted?.Invoke(this, new OnDemandScanCompletedArgs { ScanType = (SureSenseOnDemandScanType)scanType, NumScannedItems = numScannedItems, HasInfectedItems = hasInfectedItems != 0 });
	}
}
