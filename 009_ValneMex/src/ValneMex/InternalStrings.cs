/*
 * Holds compile-time string constants shared across the program: relative tool paths, command-line
 * argument fragments for the log manager tool, web addresses, registry key paths and value names,
 * a file-search pattern, browser icon key locations and a list of culture names. Each member is a
 * public const, so its value is copied into each compiled caller, and changing one requires
 * rebuilding those callers. The versioned registry keys are concatenated from Version at compile
 * time, so changing Version moves all of them.
 */
namespace ValneMex
{
    /// <summary>
    /// Container for product-specific stringlets which are prone to reuse.
    /// </summary>
    public class InternalStrings
    {
        // Filesystem entries
        public const string BrLogMgrPath = @"servers\BrLogMgr.exe";
        /// <summary>
        /// Ends in '=', so the caller appends the output zip path directly after it with no
        /// separating space.
        /// </summary>
        public const string BrLogMgrZipArgs = "zip --output_zip=";
        public const string BrLogMgrClearLogArgs = "rotate --files_to_keep=0 --dumps_to_keep=0";
        /// <summary>
        /// Begins with a space so it can be concatenated straight onto either argument string above
        /// without adding a separator.
        /// </summary>
        public const string BrLogMgrAllUsers = " --all_users";
        /// <summary>
        /// These paths have no root, so they only name a file once joined to a base directory;
        /// verbatim literals keep each backslash single.
        /// </summary>
        public const string QuaraTecPath = @"servers\QuaraTec.exe";
        public const string BellaLiaPath = @"servers\BellaLia.exe"; 
        public const string BrSecureBrowserPath = @"servers\chrome.exe";
        public const string LocalEulaPagePath = @"servers\eula.html";

        // URLs
        public const string OnlineEulaURL = "https://docs.example/EULA/2021/eula.html";
        public const string OnlineHelpURL = "https://docs.example/console/11.0/index.html";
        /// <summary>
        /// Starts with '#', so it is a page fragment to be appended to a help address rather than
        /// used alone.
        /// </summary>
        public const string OnlineHelpOutlookAppendix = "#appendix-e";
        public const string LicenseBuyURL = "https://store.example/buy/";
        public const string PortalLoginURL = "https://portal.example/login/";
        public const string OEMPrivacyPolicyURL = "http://oem.example/us/en/privacy/ww-privacy.html";

        // Version utilized for version dependent reg keys
        public const string Version = "4.4.34.927";
        public const string VersionType = "";

        // HKLM
        // Non-PVM Paths
        // This path is not localized because it is a system key that can't/shouldn't be localized
        public const string HKLMUnversionedSystemKey = "System\\CurrentControlSet\\services\\BrService";

        /// <summary>
        /// These are regular literals, so each doubled backslash is one separator; with no hive
        /// prefix they are subkey paths that must be opened under a root key such as local machine.
        /// </summary>
        public const string HKLMAgentKey = "Software\\IXVEVO\\Security Update Service";
        /// <summary>
        /// Repeats the parent path as text instead of building on HKLMAgentKey, so renaming the
        /// parent means editing both.
        /// </summary>
        public const string HKLMAgentStateKey = "Software\\IXVEVO\\Security Update Service\\State";
        public const string AgentKey_Version = "Version";
        public const string HKLMNeoKey = "Software\\IXVEVO\\IXVEVO Client Security Manager";
        public const string NeoKey_ExeDir = "exeDir";
        public const string NeoKey_ExeName = "exeName";
        public const string HKLMCompanyKey = "Software\\Bralara";
        public const string CompanyKey_Installing = "Installing";
        public const string HKLMApplicationSupportKey = "Software\\Bralara\\ApplicationSupport";
        public const string AppKey_PrettyName = "PrettyName";
        public const string ChromeAppPackRegName = "chrome";

        // PVM paths
        public const string HKLMSureAccessAppPackRegPath = "Software\\Bralara\\ApplicationSupport\\pvm";

        // SureSense AppPack path and registry keys
        public const string HKLMSureSenseAppPackRegPath = "Software\\Bralara\\ApplicationSupport\\sure_sense";
        /// <summary>
        /// The first two identifiers spell Getcaps while every string spells GetCaps; registry
        /// value names are case-insensitive on Windows.
        /// </summary>
        public const string SureSenseGetcapsFailDiskFree = "SureSenseGetCapsFailDiskFree";
        public const string SureSenseGetcapsFailRAM = "SureSenseGetCapsFailRAM";
        public const string SureSenseGetCapsFailWinVersion = "SureSenseGetCapsFailWinVersion";
        public const string SureSenseGetCapsFailSigningCerts = "SureSenseGetCapsFailSigningCerts";
        public const string SureSenseAppPack_IncompatibleProducts = "IncompatibleProducts";
        public const string HKLMProductKey = "Software\\Bralara\\vSentry";
        /// <summary>
        /// Like the agent State key, this is spelled out in full rather than derived from
        /// HKLMProductKey.
        /// </summary>
        public const string HKLMUnversionedStateKey = "Software\\Bralara\\vSentry\\State";
        public const string SureSenseState_SignaturesVersion = "SureSenseCSTSDKSignaturesVersion";

        // Versioned paths
        public const string HKLMVersionedProductKey = "Software\\Bralara\\vSentry\\" + Version;
        /// <summary>
        /// Derived from the versioned product key, so for a Version of V this is the product path,
        /// a backslash, V, then a backslash and State.
        /// </summary>
        public const string HKLMVersionedStateKey = HKLMVersionedProductKey + "\\State";
        public const string HKLMAXExitCodeKey = HKLMVersionedProductKey + "\\axExitCode";
        public const string HKLMRebootPendingKey = HKLMVersionedProductKey + "\\vSentryRebootPending";

        // HKCU
        public const string HKCUUnversionedStateKey = "Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\State";

        // Cross-process events stuff
        public const string XevtsFilePath = @"Bralara\vSentry\BrMVData\Security\Events";
        /// <summary>
        /// A wildcard search pattern for directory enumeration, not a suffix to append to file
        /// names.
        /// </summary>
        public const string XevtsFileExt = "*.xevts";

        // Globalization keys
        public const string StateKey_InstallDir = "InstallDir";
        public const string StateKey_UnversionedInstallDir = "UnversionedInstallDir";

        // Browser utility
        public const string WWWPrefix = "www.";
        /// <summary>
        /// Includes both slashes, and ZipExtension includes its leading dot, so callers append or
        /// test them without adding punctuation.
        /// </summary>
        public const string FILEPrefix = "file://";
        public const string ZipExtension = ".zip";

        // RemoteAssistance
        public const string LogPath = @"Bralara\vSentry\Logs";
        public const string CmdExe = "cmd.exe";
        public const string ExplorerExe = "explorer.exe";

        // Used for loading websites with preferred default browser icon
        public const string ChromeIconPathLocation = @"ChromeHTML\DefaultIcon";
        public const string EdgeChromiumIconPathLocation = @"MSEdgeHTM\DefaultIcon";
        public const string InternetExplorerIconPathLocation = @"IE.AssocFile.HTM\DefaultIcon";
        /// <summary>
        /// This browser's icon location is stored as a key-name prefix plus a separate subkey, so
        /// unlike the three full paths above it must be assembled before lookup.
        /// </summary>
        public const string FirefoxIconKeyPrefix = @"FirefoxHTML";
        public const string FirefoxIconSubKey = @"DefaultIcon";

        // Secureclick file upload
        public const string SureClickSupportedLanguages = "en-US, en-GB, ar-SA, bg-BG, cs-CZ, da-DK, de-DE, el-GR, es-ES, " +
                                                           "es-MX, et-EE, fi-FI, fr-FR, fr-CA, he-IL, hr-HR, hu-hu, id-ID, " +
                                                           "it-IT, ja-JP, ko-KR, lt-LT, lv-LV, nb-NO, nl-NL, pl-PL, pt-PT, pt-BR, " +
                                                           "ro-RO, ru-RU, sk_SK, sl_SI, sr-Latn-RS, sv-SE, th-TH, tr-TR, uk_UA, " +
                                                           "zh-CN, zh-TW";
    }
}
