/*
 * Exposes machine-level and per-session controls of a device service to a management (WMI)
 * provider. SureClickHelpers reads the install directory from the registry and puts its wmi server
 * folder at the front of PATH, so the native comm DLL can be found before any service handle is
 * requested. SureClickMachine keeps a per-thread service handle that GetDeviceService must fill
 * before any member that uses it, and maps booleans onto integer service properties or registry
 * values. SureClickUser binds to one session's service when it is built and reports status, VM
 * counters and recent threat events, turning service errors into default values.
 */
using ManageabilityLib;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ValneMex;

namespace com.hp.provider.sureclick
{
  /// <summary>
  /// RunInstaller(true) lets installer tooling find ProviderInstaller and register this assembly's
  /// management instrumentation.
  /// </summary>
  [System.ComponentModel.RunInstaller(true)]
  public class ProviderInstaller : DefaultManagementInstaller { }

  internal class SureClickHelpers
  {
    /// <summary>
    /// Reads InstallDir from the version-specific State key under HKLM. CreateSubKey opens the key
    /// or creates it, so a missing key or value gives "" rather than null.
    /// </summary>
    private static string InstallDir()
    {
      string path = @"Software\Bralara\vSentry\" + vSentryVersion.version + @"\State";
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
      {
        return (string)key.GetValue("InstallDir") ?? "";
      }
    }

    public static void AddBrDllToPath()
    {
      string paths = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
      // With an install dir of C:\X this yields C:\X\servers\wmi\, and with "" it yields the
      // root-relative \servers\wmi\.
      string wmiDir = InstallDir() + @"\servers\wmi\";
      // A plain substring check, so repeated calls do not add the folder twice.
      // SetEnvironmentVariable without a target changes only this process's environment.
      if (!paths.Contains(wmiDir))
      {
        // Prepending gives this folder priority over existing entries when the native DLL is
        // looked up.
        string newPaths = string.Join(Path.PathSeparator.ToString(), new string[] { wmiDir, paths });
        Environment.SetEnvironmentVariable("PATH", newPaths);
      }
    }

    /// <summary>
    /// A single empty value becomes a quoted empty field, so the result is never empty for that
    /// input. Values containing a space, comma, quote or newline are quoted with inner quotes
    /// doubled (a"b c becomes "a""b c"). Other values pass through unchanged, and an empty array
    /// gives "".
    /// </summary>
    public static string ListToCSV(string[] values)
    {
      if (values.Length == 1 && values[0].Length == 0)
      {
        return "\"\"";
      }

      var parts = new System.Collections.Generic.List<string>();
      char[] special = new char[] { ' ', ',', '"', '\n' };
      foreach (string value in values)
      {
        if (value.IndexOfAny(special) == -1)
        {
          parts.Add(value);
        }
        else
        {
          parts.Add("\"" + value.Replace("\"", "\"\"") + "\"");
        }
      }

      return string.Join(",", parts);
    }
  }

  public class SureClickMachine
  {
    /// <summary>
    /// Not called directly: passed as a callback to the comm helper in GetDeviceService.
    /// </summary>
    [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
    static extern int GetCurrentUserService(out IBrDeviceServicePerUser s);

    /// <summary>
    /// ThreadStatic gives each thread its own handle, so GetDeviceService must run on the same
    /// thread before Activate, Enable or any service-backed property, or those members hit a null
    /// handle.
    /// </summary>
    [ThreadStatic] private static IBrDeviceServicePerUser mLocalDS;
    public const string kCloudUpload = "CloudUploadEnabled";
    public const string kShowDisableButton = "vSentry.AllowDisableFromConsole"; // 1: show button
    public const string kLogLevel = "LogLevel"; // 0: log or 10: don't
    public const string kProductEnabled = "vSentry.Enabled";
    // Values stored in the registry under "SOFTWARE\Bralara\vSentry\State"
    public const string kStateKeyPath = @"SOFTWARE\Bralara\vSentry\State";
    public const string kProductActivated = "Installer.IsProductActivated";
    // Values stored in the registry under "HP\Security Update Service\State"
    public const string kAgentStateKeyPath = @"SOFTWARE\HP\Security Update Service\State";
    public const string kFingerprint = "BMS.OEMFingerprint";

    // Values for kLogLevel
    public enum LogLevels { Debug = 0, Disable = 10 };
    /// <summary>
    /// Returns at once if this thread already has a handle. Otherwise it extends PATH first so the
    /// comm DLL resolves, then fetches the current user's service. A nonzero result becomes a
    /// COMException carrying that code.
    /// </summary>
    public static void GetDeviceService()
    {
      if (mLocalDS != null) { return; }

      SureClickHelpers.AddBrDllToPath();
      int result = DeviceServiceStandIn.Comm.GetCurrentUserService(GetCurrentUserService, out mLocalDS, Console.Error.WriteLine);
      if (result != 0)
      {
        throw new COMException("GetCurrentUserService failed", result);
      }
    }

    public static void Activate()
    {
      mLocalDS.Activate(ActivationRequestType.ActivateIfNotInFactory);
    }
    public static void WakeFromPassive()
    {
      mLocalDS.WakeFromPassiveState();
    }
    public static void Enable()
    {
      mLocalDS.Enable();
    }

    public static void Disable()
    {
      // The reason string is sent along with the disable request.
      mLocalDS.Disable("Disabled via WMI");
    }

    /// <summary>
    /// Read from the registry, not the service, so it works without GetDeviceService. Any value
    /// other than the string "0", including a missing value, counts as activated, and CreateSubKey
    /// creates the key if it is absent.
    /// </summary>
    public static bool IsActivated
    {
      get
      {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(kStateKeyPath))
        {
          return (string)key.GetValue(kProductActivated) != "0";
        }
      }
    }

    public static bool IsPassive
    {
      get
      {
        int prop;
        // The service reports through an int, and any nonzero value means passive.
        mLocalDS.GetIsIsolationPassive(out prop);
        return prop != 0;
      }
    }

    public static bool IsEnabled
    {
      get
      {
        int prop;
        mLocalDS.GetPropertyBoolean(kProductEnabled, out prop);
        return prop != 0;
      }
    }

    /// <summary>
    /// The enum's ordinal (User 0, Machine 1) is what the setters pass as the property scope.
    /// </summary>
    private enum PropertyType { User, Machine }

    public static bool CloudUpload
    {
      get
      {
        int prop;
        mLocalDS.GetPropertyBoolean(kCloudUpload, out prop);
        return prop != 0;
      }
      set
      {
        int disableSetCloudUpload;
        // When the service reports a nonzero value here the write is silently dropped, and a later
        // get still returns the service's current value.
        mLocalDS.GetIsProDaasProduct(out disableSetCloudUpload);
        if (disableSetCloudUpload == 0)
        {
          mLocalDS.SetPropertyBoolean(kCloudUpload, value ? 1 : 0, (int)PropertyType.Machine);
        }
      }
    }

    public static bool ShowDisableButton
    {
      get
      {
        int prop;
        mLocalDS.GetPropertyInteger(kShowDisableButton, out prop);
        return prop != 0;
      }
      set
      {
        mLocalDS.SetPropertyInteger(kShowDisableButton, value ? 1 : 0, (int)PropertyType.Machine);
      }
    }

    public static bool Logging
    {
      get
      {
        int prop;
        mLocalDS.GetPropertyInteger(kLogLevel, out prop);
        // Any level below 10 counts as logging on (5 gives true), while the setter only ever
        // writes 0 or 10.
        return (prop < (int)LogLevels.Disable);
      }
      set
      {
        int prop = value ? (int)LogLevels.Debug : (int)LogLevels.Disable;
        mLocalDS.SetPropertyInteger(kLogLevel, prop, (int)PropertyType.Machine);
      }
    }

    public static string Fingerprint
    {
      get
      {
        // OpenSubKey returns null for a missing key, so ?. and the as-cast turn a missing key or a
        // non-string value into an empty string.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(kAgentStateKeyPath))
        {
          return (key?.GetValue(kFingerprint) as string) ?? string.Empty;
        }
      }
    }

    // Regular expression for whitelisted sites.
    // The regex should be a full match (i.e. ^...$) and in lowercase.
    static string MakeSiteRegEx()
    {
      // IPv4 Address -> X.X.X.X
      string ipv4Byte = "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])";
      // Each octet allows 0–255 without leading zeros: 255 and 7 match, 256 and 07 do not.
      string ipv4 = $"({ipv4Byte}\\.{ipv4Byte}\\.{ipv4Byte}\\.{ipv4Byte})";

      // X.X.X.X/24
      string ipv4Range = $"({ipv4}(/(3[0-2]|[1-2]?[0-9]))?)";

      // IPv6
      string hextet = "[0-9a-fA-F]{1,4}";

      // h:h:h:h:h:h:h:h
      string fullIpv6 = $"({hextet}(:{hextet}){{7}})";

      // A double colon must not be combined with 8 hextets as in "a:b:c:d::e:f:g:h"
      string noEightHextets = $"(?!:*({hextet}:+){{7}}{hextet})";

      // Address with a double colon filling the omitted hextets
      string compressedIpv6 = $"((({hextet}:)+|:)((:{hextet})+|:))";

      // Build OR condition
      string ipv6 = $"({fullIpv6}|{noEightHextets}{compressedIpv6})";

      // Add the prefix length
      string ipv6Range = $"({ipv6}(/(12[0-8]|1[0-1][0-9]|[0-9]?[0-9]))?)";

      // FQDN -> RFC 1123
      string label = $"([a-zA-Z0-9_][a-zA-Z0-9_-]{{0,62}})";
      string topLabel = $"([a-zA-Z_][a-zA-Z0-9_-]{{0,62}})";
      // A whole label may be * or +, for example *.example.com, and the same form is allowed as
      // the protocol part, as in *://.
      string labelOrWildcard = $"(\\*|\\+|{label})";
      // Either a single label, such as localhost, or dotted labels ending in a top label.
      string domainName = $"({labelOrWildcard}|({labelOrWildcard}\\.)*{topLabel})";

      // Protocol
      string protocol = $"({labelOrWildcard}://)";

      // FQDN Regex
      string fqdn = $"({protocol}?{domainName})";

      // Match the whole thing
      return $"^\\^?(({ipv4Range}|{ipv6Range})|{fqdn})$";
    }

    /// <summary>
    /// Built once when the type is initialized, and shared by every call.
    /// </summary>
    private static Regex SiteRegEx = new Regex(MakeSiteRegEx());
    /// <summary>
    /// Trims and lowercases before matching and returns that normalized form, so " Example.COM "
    /// gives "example.com". A mismatch throws with the original text.
    /// </summary>
    private static string ValidateSite(string site)
    {
      string lower = site.Trim().ToLower();
      if (SiteRegEx.IsMatch(lower) == false)
      {
        throw new Exception("Site name '" + site + "' is not valid");
      }

      return lower;
    }
  }

  public class SureClickUser
  {
    private int mSessionId;
    /// <summary>
    /// Holds the service handle for mSessionId, set once in the constructor.
    /// </summary>
    [ThreadStatic] private IBrDeviceServicePerUser mLocalDS;
    private const string kXevtsFiles = "*.xevts";
    private const string kStrAttribute = "str";
    private const string kValueAttribute = "value";
    private const string kTimeStampTag = "ucVMTimeStamp";
    private const string kSeverityTag = "ucVMSeverity";
    private const string kAlertTag = "ucVMAlert";

    [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
    static extern int GetUserServiceForSession(int sessionId, out IBrDeviceServicePerUser s);

    /// <summary>
    /// Puts the DLL folder on PATH before requesting the handle. A nonzero result throws, so a
    /// built instance always has a handle.
    /// </summary>
    public SureClickUser(int sessionId)
    {
      mSessionId = sessionId;
      SureClickHelpers.AddBrDllToPath();
      int result = DeviceServiceStandIn.Comm.GetUserServiceForSession(GetUserServiceForSession, mSessionId, out mLocalDS, Console.Error.WriteLine);
      if (result != 0)
      {
        throw new COMException("GetUserServiceForSession failed", result);
      }
    }

    public int SessionID
    {
      get { return mSessionId; }
    }

    public bool IsRunning
    {
      get
      {
        // Starts at 0 so that a failing service call reports false instead of throwing.
        int running = 0;
        try
        {
          mLocalDS.IsvSentryRunning(out running);
        }
        catch (Exception)
        { /*ignore*/ }
        return running != 0;
      }
    }

    public bool IsProtected
    {
      get
      {
        int protectWindows = 0;
        try
        {
          mLocalDS.IsUserProtected(out protectWindows);
        }
        catch (Exception)
        { /*ignore*/ }
        return protectWindows != 0;
      }
    }

    private BrActiveVMStats GetActiveVMStats()
    {
      // If the call fails, the default-constructed snapshot is wrapped instead.
      ActiveVMStats snapshot = new ActiveVMStats();
      try
      {
        mLocalDS.GetActiveVMStats(out snapshot);
      }
      catch (Exception)
      { /*ignore*/ }
      return new BrActiveVMStats(snapshot);
    }

    public int ActiveMicroVMs
    {
      // Each read fetches a fresh snapshot from the service.
      get { return GetActiveVMStats().TotalMicroVMs; }
    }

    private BrCumulativeVMStats GetCumulativeVMStats()
    {
      CumulativeVMStats snapshot = new CumulativeVMStats();
      try
      {
        mLocalDS.GetCumulativeVMStats(out snapshot);
      }
      catch (Exception)
      { /*ignore*/ }
      return new BrCumulativeVMStats(snapshot);
    }

    public long CumulativeWebPages
    {
      // The two cumulative properties each call the service separately, so their values may come
      // from different snapshots.
      get { return GetCumulativeVMStats().PagesOpened; }
    }

    public long CumulativeDocuments
    {
      get { return GetCumulativeVMStats().DocsOpened; }
    }

    /// <summary>
    /// Holds one threat event parsed from one XML document.
    /// </summary>
    private class ThreatInfo
    {
      public long Time { get; }
      public string Severity;
      public string Alert;

      public ThreatInfo(System.Xml.XmlDocument doc)
      {
        // The timestamp is read as a FILETIME count, as ToCSV shows. long.Parse throws on
        // non-numeric text, and GetSortedThreats then skips that file.
        string time = GetRequiredAttribute(doc, kTimeStampTag, kValueAttribute);
        Time = long.Parse(time);
        Severity = GetRequiredAttribute(doc, kSeverityTag, kStrAttribute);
        Alert = GetRequiredAttribute(doc, kAlertTag, kStrAttribute);
      }

      private string SafeCsvStr(string str)
      {
        // Quotes a field containing a comma, CR, LF or double quote. Unlike ListToCSV, spaces do
        // not cause quoting.
        string violators = ",\r\n\"";
        if (str.IndexOfAny(violators.ToCharArray()) < 0) { return str; }

        return "\"" + str.Replace("\"", "\"\"") + "\"";
      }

      public string ToCSV()
      {
        DateTime time = DateTime.FromFileTimeUtc(Time);
        time = time.ToLocalTime();
        // Local time in the form yyyy-MM-dd HH:mm:ss followed by the UTC offset, such as +02:00,
        // formatted with the invariant culture.
        string timeStr = time.ToString("yyyy'-'MM'-'dd HH':'mm':'sszzz", System.Globalization.CultureInfo.InvariantCulture);

        // Produces three columns: time, severity, alert.
        return string.Format("{0},{1},{2}",
            SafeCsvStr(timeStr),
            SafeCsvStr(Severity),
            SafeCsvStr(Alert));
      }
    }

    private static System.Collections.Generic.List<string> GetThreatFiles(string path)
    {
      var list = new System.Collections.Generic.List<string>();
      // An empty or missing path gives an empty list.
      if (path == "" || !Directory.Exists(path)) { return list; }

      // Per-user location
      list.AddRange(Directory.GetFiles(path, kXevtsFiles, SearchOption.AllDirectories));

      // Remove all "-info.xevts" that have a corresponding ".xevts". These are not event data.
      for (int i = list.Count - 1; i >= 0; i--)
      {
        // The loop runs backwards so that removing an item does not shift the indices still to be
        // visited.
        string filename = list[i];
        // a-info.xevts is dropped only when a.xevts is also in the list, and is kept otherwise.
        if (filename.EndsWith("-info.xevts") && list.Contains(filename.Replace("-info.xevts", ".xevts")))
        {
          list.RemoveAt(i);
        }
      }

      return list;
    }

    /// <summary>
    /// Uses the first element with that tag anywhere in the document, and throws when the element
    /// or the attribute is missing.
    /// </summary>
    private static string GetRequiredAttribute(System.Xml.XmlDocument doc, string elementName, string attributeName)
    {
      System.Xml.XmlNodeList list = doc.GetElementsByTagName(elementName);
      if (list.Count == 0)
      {
        throw new Exception(string.Format("Unable to find attributes on element {0}", elementName));
      }

      System.Xml.XmlAttribute attribute = list[0].Attributes[attributeName];
      if (attribute == null)
      {
        throw new Exception(string.Format("Unable to find attribute {0} on element {1}", attributeName, elementName));
      }

      return attribute.Value;
    }

    private System.Collections.Generic.List<ThreatInfo> GetSortedThreats()
    {
      var list = new System.Collections.Generic.List<ThreatInfo>();

      try
      {
        UserDirectoryRecordCOM userDir;
        // The events folder lies under the local app-data directory the service reports for the
        // session's user.
        mLocalDS.GetCurrentUserDirectory(out userDir);
        string path = Path.Combine(userDir.local_appdata, @"Bralara\vSentry\BrMVData\Security\Events");
        if (!Directory.Exists(path))
        {
          return list;
        }

        string[] threatFiles = GetThreatFiles(path).ToArray();
        foreach (string filename in threatFiles)
        {
          try
          {
            byte[] content;
            // Files are read through the service rather than directly, and the returned bytes are
            // then parsed as XML.
            mLocalDS.ReadScrambledFile(filename, out content);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // during Load.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(content));

            // A file that fails to read, parse or yield the required attributes is skipped. An
            // outer failure keeps whatever was already collected.
            list.Add(new ThreatInfo(doc));
          }
          catch (Exception)
          { /*ignore*/ }
        }
      }
      catch (Exception)
      { /*ignore*/ }

      // Sorts oldest first by timestamp. List.Sort is not stable, so events with equal times may
      // come back in any order.
      list.Sort(delegate (ThreatInfo x, ThreatInfo y) { return x.Time.CompareTo(y.Time); });
      return list;
    }

    public string[] Threats
    {
      get
      {
        var list = GetSortedThreats();
        const int kMaxCount = 100;
        int count = list.Count;
        // Keeps the newest 100: with 130 events, the 30 oldest at the front are removed.
        if (count > kMaxCount)
        {
          list.RemoveRange(0, count - kMaxCount);
        }

        var strings = new System.Collections.Generic.List<string>();
        foreach (ThreatInfo threat in list)
        {
          // Each remaining event becomes one CSV line, still oldest first.
          strings.Add(threat.ToCSV());
        }

        return strings.ToArray();
      }
    }
  }
}
