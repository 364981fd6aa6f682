/*
 * Models one download recorded as a registry subkey under the current user, and works out its
 * state from the file system. Load reads the subkey's values into a new instance. The constructor
 * normalizes paths, derives Site from Origin, and calls Update to probe for the target or
 * temporary file and fill the display strings and visibilities. GetFiles, polled by the window,
 * reconciles a caller's list with the registry, refreshing kept entries in place through
 * Update(Download). DeleteRegistryEntry removes the subkey, and the test helpers write fake
 * subkeys and files to exercise these paths.
 */
using ValneMex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace BrDownloadManager {
	public class Download {
		private const string REG_DOWNLOAD_HOME = "Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\4.4.10.54\\State\\Downloads";
		private const string REG_TRANSIENT_DOWNLOAD_HOME = "Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\4.4.10.54\\State\\Opening";
		private const string REG_PATH_PREFIX = "\\\\?\\";
		private const string RegFilesizeValueName = "filesize";
		private const string RegTargetpathValueName = "targetpath";
		private const string RegTemppathValueName = "temppath";
		private const string RegOriginValueName = "origin";
		private const string RegBrowsertypeValueName = "browsertype";

		public string Targetpath { get; set; }
		public string Location { get; set; }
		public string Filename { get; set; }
		public string Origin { get; set; }
		public string Site { get; set; }
		public string BrowserType { get; set; }
		public string PrettySize { get; set; }
		public string PrettySizeBytes { get; set; }
		public string ActionText { get; set; }
		public int Percent { get; set; }
		public Visibility ActionButtonVisible { get; set; }
		public Visibility SpinnerVisible { get; set; }
		public Visibility ActionTextVisible { get; set; }
		public long TargetSize { get; private set; }
		public string PrettyTargetSize { get; private set; }
		public bool InTransit { get; private set; }
		public long SizeBytes { get; private set; }

		public string PrettySizeRaw { get; private set; }

		public enum Type {
			Unknown,
			Download,
			TransientDownload,
		}

		public Type Operation { get; private set; }

		/// <summary>
		/// True when found and not in transit. LookForFile sets that state when the target file
		/// exists or when TempPath is empty.
		/// </summary>
		public bool Complete {
			get {
				return !InTransit && Found;
			}
		}

		private string Id { get; set; }
		private string TempPath { get; set; }
		private bool Found { get; set; }

		private Download(string guid, string target, string temp, string orig, long tsize, Type type, string browser)
		{
			this.Id = guid;
			this.Operation = type;
			this.SetupPaths(target, temp);
			this.TargetSize = tsize;
			this.PrettyTargetSize = Helpers.SizeBytesUserString(tsize);
			this.Origin = string.IsNullOrEmpty(orig) ? Properties.Resources.UnknownOrigin : orig;
			this.BrowserType = browser;
			this.Filename = Path.GetFileName(target);
			this.Location = Path.GetDirectoryName(target);
			this.SetupSite();
			// Update runs last because LookForFile needs the normalized paths and the BrowserType
			// set above.
			this.Update(Id);
		}

		private void SetupPaths(string target, string temp)
		{
			if (target != null)
			{
				this.Targetpath = target.Replace("/", "\\");
			}
			if (temp != null)
			{
				// Forward slashes become backslashes and \.\ segments collapse to one backslash,
				// so C:/dl/./f.tmp becomes C:\dl\f.tmp.
				this.TempPath = temp.Replace("/", "\\").Replace("\\.\\", "\\");
			}
		}

		private void SetupSite()
		{
			int doubleSlashIndex = Origin.IndexOf("://");
			if (doubleSlashIndex >= 0)
			{
				Site = Origin.Substring(doubleSlashIndex + "://".Length);
			}
			else
			{
				Site = Origin;
			}
			if (Site.Contains("/"))
			{
				Site = Site.Split('/')[0];
			}
		}

		/// <summary>
		/// Compares only the current size, expected size and transit flag. A mismatched Id is
		/// logged, but the comparison still runs.
		/// </summary>
		public bool HasChanged(Download other)
		{
			Helpers.ThrowIfNull(other, "Null download in HasChanged");
			if (Id != other.Id)
			{
				Log.Error("Called with different download entry");
			}
			return SizeBytes != other.SizeBytes || TargetSize != other.TargetSize || InTransit != other.InTransit;
		}

		/// <summary>
		/// Copies a freshly loaded entry's registry-derived fields into this instance and then
		/// re-probes the file. The object bound to a list row therefore keeps its identity across
		/// polls.
		/// </summary>
		private void Update(Download d)
		{
			this.Id = d.Id;
			this.TempPath = d.TempPath;
			this.Targetpath = d.Targetpath;
			this.TargetSize = d.TargetSize;
			this.PrettyTargetSize = d.PrettyTargetSize;
			this.Origin = d.Origin;
			this.Filename = d.Filename;
			this.Location = d.Location;
			this.Site = d.Site;
			Update(Id);
		}

		private void Update(string id)
		{
			LookForFile(id);
			UpdateSizeStrings();
			UpdateDownloadManagerControls();
		}

		/// <summary>
		/// Probes in order: the target file, then the browser's partial file, then the raw
		/// temporary path. An empty TempPath counts as finished with size 0. Finding nothing leaves
		/// Found false, which the UI shows as possibly deleted.
		/// </summary>
		private void LookForFile(string id)
		{
			// Firefox partial files use .part; every other browser type, null included, uses
			// .partial.
			string partTemp = TempPath + (BrowserType == "firefox" ? ".part" : ".partial");
			if (TempPath == "")
			{
				this.Found = true;
				this.SizeBytes = 0;
				this.InTransit = false;
				return;
			}
			else if (File.Exists(Targetpath))
			{
				OnFound(Targetpath);
				InTransit = false;
			}
			else if (File.Exists(partTemp))
			{
				this.OnFound(partTemp);
				this.InTransit = true;
			}
			else if (File.Exists(TempPath))
			{
				this.OnFound(TempPath);
				this.InTransit = true;
			}
			else
			{
				this.Found = false;
				this.SizeBytes = 0;
				this.InTransit = false;
			}
		}

		private void OnFound(string path)
		{
			this.Found = true;
			try
			{
				this.SizeBytes = new FileInfo(path).Length;
			}
			catch (Exception ex)
			{
				Log.Error("Path: " + path + " hit exception: " + ex);
			}
		}

		private void UpdateDownloadManagerControls()
		{
			// The open button also depends on the Browser.IEDownloadBlockOpen property. The action
			// text shows only while not complete, and reads Downloading when the file is found or
			// the deleted message when it is not.
			this.ActionButtonVisible = Helpers.BoolToVisiblity(Complete && !CppLibs.GetPropertyBoolean("Browser.IEDownloadBlockOpen"));
			this.SpinnerVisible = Helpers.BoolToVisiblity(InTransit && Found);
			this.ActionTextVisible = Helpers.BoolToVisiblity(!Complete);
			this.ActionText = Found ? Properties.Resources.Downloading : Properties.Resources.FileMayHaveBeenDeleted;
		}

		private void UpdateSizeStrings()
		{
			this.PrettySizeRaw = Helpers.SizeBytesUserString(SizeBytes);
			this.PrettySize = PrettySizeRaw;
			// Percent is computed only while in transit with a known target larger than the
			// current size, which keeps it under 100. For example, 300 of 800 bytes gives 37,
			// formatted with both sizes. Otherwise Percent keeps its previous value.
			if (InTransit && (TargetSize > 0) && (TargetSize > SizeBytes))
			{
				Percent = checked((int)(SizeBytes * 100d / TargetSize));
				PrettySize = string.Format(Properties.Resources.PercentBracketsSizeOf_Fmt, Percent, PrettySize, PrettyTargetSize);
			}
			if (InTransit)
			{
				PrettySize += "...";
			}
			PrettySizeBytes = string.Format(ValneMex.Properties.Resources.Size_Bytes_Fmt, SizeBytes);
		}

		public void Open()
		{
			if (Found)
			{
				Helpers.OpenFile(Targetpath);
			}
			else
			{
				Log.Warn("Cannot open file as it is not yet located.");
			}
		}

		public void OpenDirectory()
		{
			if (Found)
			{
				Helpers.OpenFileLocationAndSelect(Targetpath);
			}
			else
			{
				Helpers.OpenFileLocation(Location);
			}
		}

		public void DeleteRegistryEntry()
		{
			try
			{
				// Deletes the subkey under the home matching Operation; Unknown deletes nothing.
				// Failures are logged rather than thrown.
				switch (Operation)
				{
					case Type.Download:
						Utils.DeleteHKCUKey(REG_DOWNLOAD_HOME + "\\" + Id);
						break;
					case Type.TransientDownload:
						Utils.DeleteHKCUKey(REG_TRANSIENT_DOWNLOAD_HOME + "\\" + Id);
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Failed to DeleteRegistryEntry: " + ex);
			}

		}

		/// <summary>
		/// Reads one subkey and returns null when targetpath or temppath is absent, so callers skip
		/// it. A missing or unparsable filesize leaves the expected size at 0, which turns off the
		/// percent display.
		/// </summary>
		public static Download Load(string id, bool transient = false)
		{
			string path = REG_DOWNLOAD_HOME;
			if (transient)
			{
				path = REG_TRANSIENT_DOWNLOAD_HOME;
			}
			path += "\\" + id;
			string size = (string)(Utils.GetHKCUValue(path, RegFilesizeValueName));
			long filesize = 0;
			if (!long.TryParse(size, out filesize))
			{
				if (size == null)
				{
					Log.Warn("Download id: " + id + " can't get filesize from registry (null), this is fine once download finished");
				}
				else
				{
					Log.Error("Download id: " + id + " has invalid size: " + size);
				}
			}
			string targetpath = (string)(Utils.GetHKCUValue(path, RegTargetpathValueName));
			string temppath = SanitizePath((string)(Utils.GetHKCUValue(path, RegTemppathValueName)));
			string origin = (string)(Utils.GetHKCUValue(path, RegOriginValueName));
			string browsertype = (string)(Utils.GetHKCUValue(path, RegBrowsertypeValueName));
			if (targetpath == null || temppath == null)
			{
				return null;
			}
			Type type = transient ? Type.TransientDownload : Type.Download;
			return new Download(id, targetpath, temppath, origin, filesize, type, browsertype);
		}

		/// <summary>
		/// Strips REG_PATH_PREFIX once from the start of the path. Other paths and null pass
		/// through unchanged.
		/// </summary>
		private static string SanitizePath(string inPath)
		{
			if (inPath == null)
			{
				return null;
			}
			if (inPath.StartsWith(REG_PATH_PREFIX))
			{
				return inPath.Substring(REG_PATH_PREFIX.Length);
			}
			else
			{
				return inPath;
			}
		}

		/// <summary>
		/// Enumerates only the non-transient downloads home. List items whose Id is still present
		/// are updated in place and taken out of the dictionary, and items with no subkey are
		/// removed. Whatever remains in the dictionary is appended as new. The list object itself
		/// is never replaced.
		/// </summary>
		public static void GetFiles(ref List<Download> list)
		{
			Dictionary<string, Download> dict = new Dictionary<string, Download>();
			List<string> subKeys = Utils.EnumHKCUSubKeys(REG_DOWNLOAD_HOME);
			if (subKeys != null)
			{
				foreach (string subKey in subKeys)
				{
					Download d = Load(subKey);
					if (d != null)
					{
						dict[subKey] = d;
					}
				}
			}

			// Remove elements that got deleted
			List<Download> toDelete = new List<Download>();
			// Removals are collected and applied after this loop, because changing a List during
			// foreach throws.
			foreach (Download d in list)
			{
				if (dict.ContainsKey(d.Id))
				{
					d.Update(dict[d.Id]);
					dict.Remove(d.Id);
				}
				else
				{
					toDelete.Add(d);
				}
			}
			foreach (Download d in toDelete)
			{
				list.Remove(d);
			}
			// These are the new elements now in the dictionary.
			foreach (string key in dict.Keys)
			{
				list.Add(dict[key]);
			}
		}

		// Below functions used to test UI
		public static void CreateTestDownload(string id, bool transient)
		{
			// Only the ids TEST1, TEST2 and TEST3 create anything. Each gets a timestamp-named
			// .txt in the temp folder with a .temp path beside it.
			TestDownloadType type = TestDownloadType.None;
			if (id == "TEST1")
			{
				type = TestDownloadType.WriteFile;
			}
			else if (id == "TEST2")
			{
				type = TestDownloadType.DownloadHung;
			}
			else if (id == "TEST3")
			{
				type = TestDownloadType.FileDeleted;
			}
			else
			{
				return;
			}

			long filesize = 800;
			string ms = DateTime.Now.ToString("yyyyMMdd-HHmmssfff", CultureInfo.InvariantCulture);
			string randomFilename = ms + ".txt";
			string targetpath = Path.Combine(Path.GetTempPath(), randomFilename);
			string temppath = targetpath + ".temp";
			string origin = "http://someCompany.com/somepath";
			string browsertype = null;
			CreateTestDownload(id, transient, filesize, targetpath, temppath, origin, browsertype, type);
		}

		private enum TestDownloadType { None, WriteFile, DownloadHung, FileDeleted }

		private static void CreateTestDownload(string id, bool transient, long filesize, string targetpath, string temppath, string origin, string browsertype, TestDownloadType downloadType)
		{
			// Registry.SetValue needs a full path that starts with the root key name, unlike the
			// HKCU-relative paths used elsewhere.
			string keyPath = @"HKEY_CURRENT_USER\";
			if (transient)
			{
				keyPath += REG_TRANSIENT_DOWNLOAD_HOME;
			}
			else
			{
				keyPath += REG_DOWNLOAD_HOME;
			}
			keyPath += "\\" + id;

			CreateTestRegistryValue(keyPath, RegFilesizeValueName, filesize.ToString());
			CreateTestRegistryValue(keyPath, RegTargetpathValueName, targetpath);
			CreateTestRegistryValue(keyPath, RegTemppathValueName, temppath);
			CreateTestRegistryValue(keyPath, RegOriginValueName, origin);
			CreateTestRegistryValue(keyPath, RegBrowsertypeValueName, browsertype);
			if (downloadType == TestDownloadType.WriteFile)
			{
				new System.Threading.Thread(() => {
					try
					{
						using (StreamWriter sw = new StreamWriter(temppath))
						{
							// Each step writes filesize/100 characters in 8-character blocks. For
							// 800 that is one block every 200 ms, so the .temp file reaches 800
							// bytes after about 20 seconds. It is then moved to the target path,
							// which makes the entry complete.
							long iterations = 100;
							long chunk = filesize / iterations;
							for (int iter = 0; iter < iterations; iter++)
							{
								for (int i = 0; i < chunk; i += 8)
								{
									sw.Write("01234567");
								}
								sw.Flush();
								System.Threading.Thread.Sleep(200);
							}
						}
						File.Move(temppath, targetpath);
					}
					catch (Exception ex)
					{
						Log.Error("Failed to write file: " + targetpath + " - exception: " + ex);
					}
				})
				{ IsBackground = true }.Start();
			}
			else if (downloadType == TestDownloadType.DownloadHung)
			{
				// DownloadHung only creates a temp file that stays empty. FileDeleted creates no
				// file, so its entry shows as not found.
				File.Create(temppath);
			}
		}

		private static void CreateTestRegistryValue(string subkey, string valueName, string valueValue)
		{
			// Skips any null argument, so a null browsertype writes no value. Registry.SetValue
			// creates the key when it is missing.
			if (subkey == null || valueName == null || valueValue == null)
			{
				return;
			}
			Microsoft.Win32.Registry.SetValue(subkey, valueName, valueValue);
		}
	}
}
