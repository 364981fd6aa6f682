/*
 * Builds lists of SystemInfoEntry rows describing the machine for display. FetchExtraInfo queries
 * WMI for the operating system and processor. GetSystemInfoEntries reads a
 * KryptonDeviceCapabilities collection by capability name through typed getters that fall back to
 * false, 0 or an empty string when a lookup fails. Version strings pass through
 * DisplayVersionNumber or DisplayVersionName, whose null result either drops an optional row or
 * becomes the not-installed text inside SystemInfoEntry.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace ValneMex
{
	public class SystemInfo
	{
		/// <summary>
		/// Software info is gathered before hardware, each in its own try block, so a WMI failure
		/// in one still returns the rows the other added; the list may be empty but is never null.
		/// </summary>
		public List<SystemInfoEntry> FetchExtraInfo()
		{
			List<SystemInfoEntry> ret = new List<SystemInfoEntry>();
			try
			{
				GetSoftwareInfo(ret);
				
			}
			catch (Exception e)
			{
				Log.Error("Unexpected exception fetching software info: " + e);
			}
			try
			{
				GetHardwareInfo(ret);
			}
			catch (Exception e)
			{
				Log.Error("Unexpected exception fetching hardware info: " + e);
			}

			return ret;
		}
		
		/// <summary>
		/// Adds one CPU row per Win32_Processor instance, so a machine reporting two processors
		/// gets two rows; the using declaration disposes the searcher when the method returns.
		/// </summary>
		void GetHardwareInfo(List<SystemInfoEntry> output)
		{
			using ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Processor"));
			foreach (var q in searcher.Get())
			{
				output.Add(new SystemInfoEntry(Properties.Resources.Hardware_CPU, q["Name"].ToString(), false));
			}
		}
		
		/// <summary>
		/// Instances missing Caption or Version add no row. The UBR registry value is appended only
		/// when it comes back as an int, e.g. Version "10.0.19045" with UBR 3803 shows as
		/// "10.0.19045.3803"; any other result leaves the version as WMI gave it.
		/// </summary>
		void GetSoftwareInfo(List<SystemInfoEntry> output)
		{
			using ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
			foreach (var q in searcher.Get())
			{
				var caption = q["Caption"];
				var version = q["Version"];

				if(caption != null && version != null)
				{
					string true_caption = caption.ToString().Trim();
					string true_version = version.ToString().Trim();
					object UBRversion = ValneMex.Utils.GetHKLMValue(@"Software\Microsoft\Windows NT\CurrentVersion", "UBR");
					if (UBRversion is int)
					{
						true_version+="." + UBRversion.ToString();
					}

					string displayString = $"{true_caption} {true_version}";
						output.Add(new SystemInfoEntry(Properties.Resources.Version_OS, displayString, true));
				}
			}

		}

		
		/// <summary>
		/// Returns the first capability whose name matches exactly, so later duplicates are never
		/// reached; a missing name throws, which the generic overload turns into a default value.
		/// </summary>
		static ManageabilityLib.IKryptonDeviceCapability GetCapByName(ManageabilityLib.KryptonDeviceCapabilities caps, string capName)
		{
			string name = default;
			foreach (ManageabilityLib.IKryptonDeviceCapability cap in (Array)caps.caps)
			{
				cap.GetName(out name);
				if (name == capName)
					return cap;
			}
			
			throw new Exception("Capability " + capName + " not found");
		}
		
		/// <summary>
		/// Reports absence as false instead of throwing, so callers can skip optional rows without
		/// the error log the typed getters write.
		/// </summary>
		static bool HasCapability(ManageabilityLib.KryptonDeviceCapabilities caps, string capName)
		{
			string name = default;
			foreach (ManageabilityLib.IKryptonDeviceCapability cap in (Array)caps.caps)
			{
				cap.GetName(out name);
				if (name == capName)
					return true;
			}
			return false;
		}
		
		delegate T Getter<T> (ManageabilityLib.IKryptonDeviceCapability cap);
		
		/// <summary>
		/// The catch covers both a missing capability and any exception from the getter itself;
		/// either way one error is logged and defaultValue is returned.
		/// </summary>
		static T GetCapByName<T>(ManageabilityLib.KryptonDeviceCapabilities caps, string capName, Getter<T> getter, T defaultValue)
		{
			try
			{
				var cap = GetCapByName(caps, capName);
				return getter(cap);
			}
			catch
			{
				Log.Error("Unable to get device capability " + capName + " - using default value");
				return defaultValue;
			}
		}
		
		static bool GetBoolCapByName(ManageabilityLib.KryptonDeviceCapabilities caps, string capName)
		{
			return GetCapByName(caps, capName, (cap) => {
				cap.GetBoolValue(out int v);
				return v != 0;
			}, false);
		}
		
		private static int GetIntCapByName(ManageabilityLib.KryptonDeviceCapabilities caps, string capName)
		{
			return GetCapByName(caps, capName, (cap) => {
				cap.GetIntValue(out int v);
				return v;
			}, 0);
		}
		
		private static string GetStringCapByName(ManageabilityLib.KryptonDeviceCapabilities caps, string capName)
		{
			return GetCapByName(caps, capName, (cap) => {
				cap.GetStringValue(out string v);
				return v;
			}, "");
		}
		
		/// <summary>
		/// A missing capability still yields a row, showing the text for false, because
		/// GetBoolCapByName defaults to false.
		/// </summary>
		SystemInfoEntry MakeSystemInfoEntryFromCap(ManageabilityLib.KryptonDeviceCapabilities caps, string description, string boolCapName, bool software)
		{
			bool v = GetBoolCapByName(caps, boolCapName);
			return new SystemInfoEntry(description, Helpers.BoolToYesNo(v), software);
		}
		
		public List<SystemInfoEntry> GetSystemInfoEntries(ManageabilityLib.KryptonDeviceCapabilities caps)
		{
			List<SystemInfoEntry> entries = new List<SystemInfoEntry>();
			
			bool win = GetBoolCapByName(caps, "WIN");
			bool amd = GetBoolCapByName(caps, "AMD");
			
			// CPU rows appear only when WIN reads false. With AMD set, one fixed row built from
			// false is added; otherwise the four Intel rows are added only when this process runs
			// as x86 or x64, so other architectures get no CPU rows.
			if (!win)
			{
				// hardware info
				if (amd)
				{
					entries.Add(new SystemInfoEntry(Properties.Resources.Hardware_SupportedAMDCPUFamily, Helpers.BoolToYesNo(false), false));
				}
				else
				{
					var arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
					if (arch == System.Runtime.InteropServices.Architecture.X86 || arch == System.Runtime.InteropServices.Architecture.X64)
					{
						// Intel
						entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Hardware_VTInCPU, "CPUID_VT", false));
						entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Hardware_VTInBios, "BIOS_VT", false));
						entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Hardware_NXInBios, "BIOS_NX", false));
						entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Hardware_EPTInCPU, "EPT", false));
					}
				}
			}
			
			// Always added; a missing MEM_MB capability is logged and shown as 0 through the
			// resource format.
			int mem_mb = GetIntCapByName(caps, "MEM_MB");
			entries.Add(new SystemInfoEntry(Properties.Resources.Hardware_PhysicalMemory, string.Format(Properties.Resources.Size_MB_Fmt, mem_mb), false));
			
			// software info

			string office_version = GetStringCapByName(caps, "OFFICE_VERSION_FULL");
			// The Office row is always added; an empty or "0" value becomes null, which
			// SystemInfoEntry shows as not installed.
			entries.Add(new SystemInfoEntry(Properties.Resources.Version_MicrosoftOffice, DisplayVersionName(office_version), /*software=*/ true));

			if (HasCapability(caps, "OFFICE_UI_LANG_PACKS_OK"))
				entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Software_OfficeUiLanguages, "OFFICE_UI_LANG_PACKS_OK", /*software=*/ true));

			string version = DisplayVersionNumber(GetStringCapByName(caps, "Microsoft Office Lync"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_Lync, version, /*software=*/ true));
			
			// If Acrobat gives no usable version, both description and version switch to Adobe
			// Reader, and the row is added even when that is null too.
			string acrobat_desc = Properties.Resources.Version_AcrobatPro;
			string acrobat_version = DisplayVersionNumber(GetStringCapByName(caps, "Adobe Acrobat"));
			if (acrobat_version == null)
			{
				acrobat_desc = Properties.Resources.Version_AdobeReader;
				acrobat_version = DisplayVersionNumber(GetStringCapByName(caps, "Adobe Reader"));
			}

			entries.Add(new SystemInfoEntry(acrobat_desc, acrobat_version, /*software=*/ true));
			
			// Each of these rows is added only when its capability yields a value other than null,
			// "" or "0"; a missing capability reads as "" and so drops the row.
			version = DisplayVersionNumber(GetStringCapByName(caps, "Google Chrome"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_Chrome, version, /*software=*/ true));

			version = DisplayVersionNumber(GetStringCapByName(caps, "Microsoft Internet Explorer"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_IE, version, /*software=*/ true));

			version = DisplayVersionNumber(GetStringCapByName(caps, "Lotus Notes"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_LotusNotes, version, /*software=*/ true));

			version = DisplayVersionNumber(GetStringCapByName(caps, "Mozilla Firefox ESR"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_FirefoxESR, version, /*software=*/ true));

			version = DisplayVersionNumber(GetStringCapByName(caps, "Mozilla Firefox"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_Firefox, version + " (Unsupported)", /*software=*/ true));

			version = DisplayVersionNumber(GetStringCapByName(caps, "Skype"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_Skype, version, /*software=*/ true));

			if (HasCapability(caps, "VBA_FOR_OFFICE"))
				entries.Add(MakeSystemInfoEntryFromCap(caps, Properties.Resources.Software_VBAInstalled, "VBA_FOR_OFFICE", /*software=*/ true));
			
			version = DisplayVersionNumber(GetStringCapByName(caps, "Windows Media Player"));
			if (version != null)
				entries.Add(new SystemInfoEntry(Properties.Resources.Version_WindowsMedia, version, /*software=*/ true));

			return entries;
		}
		
		
		/// <summary>
		/// Null, empty and "0" all mean no version; anything else, e.g. "12.1", is passed as
		/// argument 0 of the VersionString_Fmt resource.
		/// </summary>
		string DisplayVersionNumber(string input)
		{
			if (input == null || input == "" || input == "0")
				return null;
					
			return string.Format(Properties.Resources.VersionString_Fmt, input);
		}
		
		string DisplayVersionName(string input)
		{
			if (input == null || input == "" || input == "0")
				return null;
					
			return input;
		}
		string DisplayVersionNumberFixCommas(string input)
		{
			if (input == null)
				return null;
			
			return DisplayVersionNumber(input.Replace(',', '.'));
		}

	}
	
	
}
