/*
 * Declares the managed shapes of a COM management interface: one dispatchable interface, the value
 * structs exchanged through it, and the enums those structs carry. None of it runs logic; it is
 * data layout for the interop marshaler. Field order, Pack values and MarshalAs attributes fix
 * each struct's native offsets, so reordering or retyping one field shifts every later offset.
 * Several structs pair a count with a raw IntPtr, and the marshaler copies only the address, so
 * reading those entries is left to the caller. Many enums give a second name to an existing value.
 */
namespace ManageabilityLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With no InterfaceType attribute, a ComImport interface is treated as dual, so these
    /// declarations map in order onto the vtable slots after IDispatch's; inserting or reordering a
    /// method shifts every later slot. PreserveSig is not set, so a failing native HRESULT surfaces
    /// as a thrown exception rather than a return value.
    /// </summary>
    [ComImport, Guid("06BA30AB-9375-47ED-ADEE-799D69D99314"), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface IKryptonDeviceCapability {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetName([MarshalAs(UnmanagedType.BStr)] out string name);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetValue([MarshalAs(UnmanagedType.Struct)] out object value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetBoolValue(out int value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetIntValue(out int value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetStringValue([MarshalAs(UnmanagedType.BStr)] out string value);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("759BF160-62B0-4E2F-8AD1-314ED11843E6")]
    public struct KryptonDeviceCapabilities {
        /// <summary>
        /// A SAFEARRAY of VT_UNKNOWN arrives as object[] whose elements are runtime-callable
        /// wrappers; casting one to IKryptonDeviceCapability issues a QueryInterface and throws
        /// InvalidCastException if the object does not support it.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        public object[] caps;
    }
    /// <summary>
    /// Every member except None is a distinct single bit, so values combine with bitwise OR. All is
    /// its own bit 128 and not the union of the others: 1|2|4|8|16|32|64 = 127, so a mask of 127
    /// never includes it.
    /// </summary>
    public enum KryptonDeviceCapabilitiesType {
        KryptonDeviceCapabilitiesTypeNone = 0,
        KryptonDeviceCapabilitiesTypeInitStage1 = 1,
        KryptonDeviceCapabilitiesTypeInitStage2 = 2,
        KryptonDeviceCapabilitiesTypeOffice = 4,
        KryptonDeviceCapabilitiesTypeCPUCap = 8,
        KryptonDeviceCapabilitiesTypePermanent = 16,
        KryptonDeviceCapabilitiesTypeUxen = 32,
        KryptonDeviceCapabilitiesTypeBRM = 64,
        KryptonDeviceCapabilitiesTypeAll = 128,
        /// <summary>
        /// Shares the value 128 with All; with duplicate values Enum.ToString may return either
        /// name, so compare numerically rather than by name.
        /// </summary>
        Type_Krypton_DM = KryptonDeviceCapabilitiesTypeAll,
    }

    /// <summary>
    /// On 64-bit the two ints fill offsets 0 and 4, the BSTR pointer takes 8 to 16, and the
    /// remaining seven ints run from 16 to 44 with no padding, for 44 bytes; on 32-bit the pointer
    /// takes only 4 bytes and the size drops to 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct LicenseInformation {
        public int baseFeaturesLicensed;
        public int developerKeyLicensed;
        [MarshalAs(UnmanagedType.BStr)]
        public string mainLicenseKey;
        public int mainLicenseSku;
        public int perpetual;
        public int expiredAndDisabled;
        public int daysLeftUntilExpiry;
        public int daysLeftUntilDisabled;
        public int graceDurationDays;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct LoadedTemplateInfo {
        /// <summary>
        /// The nested MachineSpec is a single BSTR, so it occupies one pointer slot inline at
        /// offset 0.
        /// </summary>
        public MachineSpec templateSpec;
        [MarshalAs(UnmanagedType.BStr)]
        public string stage2Uuid;
        [MarshalAs(UnmanagedType.BStr)]
        public string stage1Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string stage2Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string locationPath;
        public long systemMemory;
        public long cpuCount;
        /// <summary>
        /// The int and the uint together fill 8 bytes. On 64-bit this places stage1CreationTime at
        /// offset 64 on an 8-byte boundary with no padding, giving an 80-byte struct.
        /// </summary>
        public int touchEnabled;
        public uint generationCount;
        public long stage1CreationTime;
        public long stage2CreationTime;
    }

    /// <summary>
    /// Holds nothing but one BSTR pointer, so embedding it costs exactly one pointer-sized slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MachineSpec {
        [MarshalAs(UnmanagedType.BStr)]
        public string jsonRepresentation;
    }

    /// <summary>
    /// Both fields are 4-byte aligned: action is 4 bytes and the qualifier chain resolves inline to
    /// three ints (12 bytes), so the struct is 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("0FF97B7B-4A4C-46E1-968B-F7C18A787219")]
    public struct ManagementAgentAction {
        public ManagementAgentActionType action;
        public ManagementAgentActionQualifier qualifier;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("6566BACC-9169-4F1A-995E-8F1AFD80192D")]
    public struct ManagementAgentActionQualifier {
        public MgmtActionTmplCreateBlockedQualifier tmplCreateBlocked;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("7FE7490F-BC6F-4190-AD06-2FE1E68B3619")]
    public struct ManagementAgentActionResult {
        public ManagementAgentActionType action;
        public uint delayInSeconds;
    }

    /// <summary>
    /// The values are non-contiguous and declared out of numeric order (0, 11, 12, 15, 16, then 1
    /// to 4). Casting an unlisted int such as 5 still compiles and yields an unnamed value, so
    /// Enum.IsDefined is the way to spot unknown codes.
    /// </summary>
    [Guid("0CFA5685-DA8E-433D-B264-FFDE9898B108")]
    public enum ManagementAgentActionType {
        MgmtActionUnknown = 0,
        MgmtActionInitFailed = 11,
        MgmtActionCancelInitFailed = 12,
        MgmtActionTmplCreateBlocked = 15,
        MgmtActionCancelTmplCreateBlocked = 16,
        /// <summary>
        /// Equals MgmtActionTmplCreateBlocked (15), so a switch cannot list both names as separate
        /// cases.
        /// </summary>
        TemplateCreationBlocked = MgmtActionTmplCreateBlocked,
        RequestRestart = 1,
        InformTechnicalSupport = 2,
        LastTemplatingUpdatesFailed = 3,
        LastTemplateCreateFailedOnAction = 4,
    }

    /// <summary>
    /// ComConversionLoss marks a pointer whose target type could not be expressed here, so only
    /// length and the raw address are copied. On 64-bit, length sits at 0, four bytes of padding
    /// follow, and actions sits at 8, for 16 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("226EE840-8406-4863-83BE-B6AD87D3CAAA"), ComConversionLoss]
    public struct ManagementAgentActionsList {
        public int length;
        [ComConversionLoss]
        public System.IntPtr actions;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("59742192-E6D6-46E4-AC29-F2B508EB5887")]
    public struct MgmtActionTmplCreateBlockedQualifier {
        public TemplateCreationExtendedError blockedExtendedError;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("F9402464-8A3D-4596-9D2F-517E8EE3D3A5")]
    public struct MicroVMInfo {
        public long vmId;
        [MarshalAs(UnmanagedType.BStr)]
        public string vmName;
        /// <summary>
        /// The field shares its type's name; C# allows this, and inside the struct the identifier
        /// resolves to the field or to the type as the context requires.
        /// </summary>
        public VMBasicState VMBasicState;
        public VMDetailState VMDetailState;
        public long activeAppId;
        public long vmFirstActivationElapsedMs;
        public long vmLastActivationElapsedMs;
        public BralaraNetworkContainmentType vmNetworkStatus;
        [MarshalAs(UnmanagedType.BStr)]
        public string stage2TemplateName;
        [MarshalAs(UnmanagedType.BStr)]
        public string stage1TemplateName;
        /// <summary>
        /// Both nested structs embed their count and raw pointer inline; the data at those pointers
        /// is not converted when a MicroVMInfo is marshaled.
        /// </summary>
        public MicroVMInfoRuntimeStats runtimeStats;
        public MicroVMProxyList proxyList;
        /// <summary>
        /// These three fields are plain 4-byte ints, so any flag-like meaning is tested as zero or
        /// nonzero.
        /// </summary>
        public int suspicious;
        public int score;
        public int isProtected;
    }

    /// <summary>
    /// Pairs a BSTR with a VARIANT. When read with Marshal.PtrToStructure, the VARIANT becomes a
    /// boxed managed value whose runtime type depends on the variant's VT tag.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MicroVMInfoRuntimeStat {
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.Struct)]
        public object value;
    }

    /// <summary>
    /// The pair is copied as an int and an address only; walking the entries needs Marshal methods
    /// on stats, advancing by the native element size each step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct MicroVMInfoRuntimeStats {
        public int count;
        [ComConversionLoss]
        public System.IntPtr stats;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct MicroVMProxyList {
        public int count;
        [ComConversionLoss]
        public System.IntPtr proxies;
    }

    /// <summary>
    /// With Pack 8 the offsets are state 0, progress 4 to 12, latestCreationTime 16 (four padding
    /// bytes, since a long aligns to 8) and error 24 to 36, and the size rounds up to 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct OverallTemplateCreateData {
        public OverallTemplateCreateStateFlags state;
        public OverallTemplateCreateProgress progress;
        public long latestCreationTime;
        public TemplateCreationExtendedError error;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct OverallTemplateCreateProgress {
        public int secondsRemaining;
        public int percentage;
    }
    /// <summary>
    /// Members are single bits apart from None (0); HasFlag(OverallTemplateCreateStateNone) returns
    /// true for every value, so None must be tested with equality instead.
    /// </summary>
    public enum OverallTemplateCreateStateFlags {
        OverallTemplateCreateStateNone = 0,
        OverallTemplateCreateStatePending = 1,
        OverallTemplateCreateStateInProgress = 2,
        OverallTemplateCreateStateErrored = 4,
        OverallTemplateCreateStateCanceling = 8,
        OverallTemplateCreateStateCanceled = 16,
        OverallTemplateCreateStateCompleted = 32,
        OverallTemplateCreateStateBlocked = 64,
        OverallTemplateCreateStatePausedInProgress = 128,
        OverallTemplateCreateStatePausedPending = 256,
    }

    /// <summary>
    /// Two 4-byte enums and an int with Pack 4 give a 12-byte struct that nests inline in
    /// UserState.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("C9549ECF-385A-481F-9EE6-4BA2763B33BF")]
    public struct ProtectedState {
        public ProtectionMode ieBrowsing;
        public ProtectionMode documents;
        public int vSentryEnabled;
    }

    /// <summary>
    /// No member has the value 0, so a zero-initialized ProtectedState holds a ProtectionMode with
    /// no name. Protected and Enabled both alias 1, so ToString on 1 may yield any of three names.
    /// </summary>
    [Guid("8D6DDA53-3FE3-4BF4-81C7-4804CCD9CA69")]
    public enum ProtectionMode {
        ProtectedMode = 1,
        UnProtectedModeDisabled = 2,
        BlockedMode = 5,
        Protected = ProtectedMode,
        Unsafe = UnProtectedModeDisabled,
        NotRunning = BlockedMode,
        Enabled = ProtectedMode,
    }

    /// <summary>
    /// Values run 0 to 9 as exclusive states rather than bits, unlike ProxyStateFlag below.
    /// </summary>
    public enum ProxyState {
        PROXY_STATE_UNINIT = 0,
        PROXY_STATE_ACTIVE = 1,
        PROXY_STATE_AUDIO = 2,
        PROXY_STATE_CLIPBOARD = 3,
        PROXY_STATE_BACKGROUND = 4,
        PROXY_STATE_VISIBLE = 5,
        PROXY_STATE_HIDDEN = 6,
        PROXY_STATE_BITMAP = 7,
        PROXY_STATE_ERROR = 8,
        PROXY_STATE_UNKNOWN = 9,
    }

    /// <summary>
    /// Single bits 1, 2, 4 and 8 that combine up to 15; there is no zero member, so an empty
    /// combination has no name.
    /// </summary>
    public enum ProxyStateFlag {
        ProxyFlagActive = 1,
        ProxyFlagLoading = 2,
        ProxyFlagVisible = 4,
        ProxyFlagBackgroundActivity = 8,
    }

    /// <summary>
    /// The ushort sits at offset 0, two padding bytes follow, and the uint sits at 4, for 8 bytes;
    /// progress cannot exceed 65535.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("8E719AE8-7734-4743-B98C-2242C84C2BCB")]
    public struct StateProgress {
        public ushort progress;
        public uint secondsRemaining;
    }

    /// <summary>
    /// Twelve pointer fields, 96 bytes on 64-bit, whose names match the UserState*Qualifier structs
    /// below. Of the UserStateType states 1 to 13, only RunningSuspended has no field of the same
    /// name here. The pointed-to data is never converted automatically.
    /// </summary>
    [ComConversionLoss, StructLayout(LayoutKind.Sequential, Pack = 8), Guid("2310E7DC-D10B-449F-8D31-A79CFC03DD10")]
    public struct StateQualifier {
        [ComConversionLoss]
        public System.IntPtr running;
        [ComConversionLoss]
        public System.IntPtr foregroundTemplating;
        [ComConversionLoss]
        public System.IntPtr disabled;
        [ComConversionLoss]
        public System.IntPtr stopped;
        [ComConversionLoss]
        public System.IntPtr blockedPermanent;
        [ComConversionLoss]
        public System.IntPtr blockedTransient;
        [ComConversionLoss]
        public System.IntPtr checkingRequirement;
        [ComConversionLoss]
        public System.IntPtr checkingTemplate;
        [ComConversionLoss]
        public System.IntPtr noTemplate;
        [ComConversionLoss]
        public System.IntPtr backgroundTemplating;
        [ComConversionLoss]
        public System.IntPtr checkingMachineStatus;
        [ComConversionLoss]
        public System.IntPtr pendingAutoUpdates;
    }

    /// <summary>
    /// All (0x371) is the OR of every other member: 0x1 + 0x10 + 0x20 + 0x40 + 0x100 + 0x200 = 1 +
    /// 16 + 32 + 64 + 256 + 512 = 881 = 0x371.
    /// </summary>
    public enum TemplateCreateCategory {
        TemplateCreateCategoryNone = 0,
        TemplateCreateCategoryManual = 1,
        TemplateCreateCategoryNewInstall = 0x10,
        TemplateCreateCategoryUpgrade = 0x20,
        TemplateCreateCategoryNoTemplate = 0x40,
        TemplateCreateCategoryTemplateUpdate = 0x100,
        TemplateCreateCategoryTemplateDamaged = 0x200,
        TemplateCreateCategoryAll = 0x371,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TemplateCreateProgress {
        public TemplateCreateProgressState progressState;
        public int secondsRemaining;
    }

    /// <summary>
    /// Values rise in one numeric sequence, with stage 1 taking 1 to 19 and stage 2 taking 20 to
    /// 41, so plain integer comparisons order any two steps.
    /// </summary>
    public enum TemplateCreateProgressState {
        NotStarted = 0,
        Stage1NotStarted = 1,
        Stage1Starting = 2,
        Stage1PreparingSwapData = 3,
        Stage1GuestToolsCommit = 4,
        Stage1ShallowManifestCommit = 5,
        Stage1CatalogBinariesCommit = 6,
        Stage1GuestRegistryConfigurationCommit = 7,
        Stage1CreateTemplateVM = 8,
        Stage1ConfigureTemplateVMHardware = 9,
        Stage1SecondBootStart = 10,
        Stage1SecondBootCopyingAtomicTemplateData = 11,
        Stage1SecondBootCopyingGuestTools = 12,
        Stage1SecondBootPoweringOn = 13,
        Stage1SecondBootStartingIPC = 14,
        Stage1SecondBootConfiguringGuest = 15,
        Stage1SecondBootShuttingDown = 16,
        Stage1SealingData = 17,
        Stage1ExtractingUserRegistry = 18,
        Stage1Finished = 19,
        Stage2NotStarted = 20,
        Stage2Starting = 21,
        Stage2PatchUserRegistry = 22,
        Stage2CreateTemplateVM = 23,
        Stage2ConfigureTemplateVMHardware = 24,
        Stage2LastBootPoweringOn = 25,
        Stage2LastBootStartingIPC = 26,
        Stage2LastBootPreMemoryOptimizeAdjustResolution = 27,
        Stage2LastBootConfiguringGuest = 28,
        Stage2LastBootMemoryOptimizePrep = 29,
        Stage2LastBootMemoryOptimizeDoc = 30,
        Stage2LastBootMemoryOptimizeMidwayFlush = 31,
        Stage2LastBootMemoryOptimizeExternalApps = 32,
        Stage2LastBootMemoryOptimizeBrowser = 33,
        Stage2LastBootMemoryOptimizeEndLastBootExternal = 34,
        Stage2LastBootMemoryOptimizeEndLastBoot = 35,
        Stage2LastBootPostMemoryOptimizeAdjustResolution = 36,
        Stage2LastBootSettleGuest = 37,
        Stage2LastBootCreatingSnapshot = 38,
        Stage2LastBootBootShuttingDown = 39,
        Stage2TemplateSeal = 40,
        Stage2Finished = 41,
        /// <summary>
        /// Aliases Stage2Finished (41) as the upper bound of the sequence, so ToString on 41 may
        /// return either name.
        /// </summary>
        TemplateCreateProgressStateLast = 41,
    }

    /// <summary>
    /// Values 0 to 9 are exclusive states, not bits; the five *Type names below reuse existing
    /// values.
    /// </summary>
    public enum TemplateCreateRequestState {
        TemplateInValid = 0,
        TemplateQueued = 1,
        TemplateInProgress = 2,
        TemplateErrored = 3,
        TemplateCanceled = 4,
        TemplateCompleted = 5,
        TemplateBlocked = 6,
        TemplateCanceling = 7,
        TemplatePausedQueued = 8,
        TemplatePausedInProgress = 9,
        StartingType = TemplateQueued,
        InProgressType = TemplateInProgress,
        CancelingType = TemplateCanceling,
        PausedQueuedType = TemplatePausedQueued,
        PausedInProgressType = TemplatePausedInProgress,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TemplateCreateState {
        public MachineSpec spec;
        public TemplateCreateRequestState state;
        public TemplateCreateProgress progress;
        public TemplateStageData stage1;
        public TemplateStageData stage2;
        public TemplateCreationExtendedError error;
        /// <summary>
        /// Stored as uint, while TemplateCreateCategory is int-based, so testing it against that
        /// enum's bits needs an explicit cast.
        /// </summary>
        public uint categories;
        [MarshalAs(UnmanagedType.BStr)]
        public string reason;
        public int generation;
    }

    /// <summary>
    /// The marshaler copies only length and the raw address in a, not the entries it points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("166DFA18-FDFB-4908-9755-E30C8D9B313E"), ComConversionLoss]
    public struct TemplateCreateStateList {
        public int length;
        [ComConversionLoss]
        public System.IntPtr a;
    }

    /// <summary>
    /// Three ints make 12 bytes with 4-byte alignment; the struct nests inline in the action
    /// qualifier, OverallTemplateCreateData and TemplateCreateState.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("76055E9D-3B85-4FE6-97AD-CE91FE663B5B")]
    public struct TemplateCreationExtendedError {
        public int CreationErrorCode;
        public int BlockedPermanentFlags;
        public int BlockedTransientFlags;
    }

    /// <summary>
    /// The two trailing pointers are copied as bare addresses, so their targets must be read
    /// separately after the BSTR fields have been converted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct TemplateDataForUser {
        public int ignoredUser;
        [MarshalAs(UnmanagedType.BStr)]
        public string userSid;
        [MarshalAs(UnmanagedType.BStr)]
        public string coveringTemplate;
        [MarshalAs(UnmanagedType.BStr)]
        public string usableTemplate;
        [ComConversionLoss]
        public System.IntPtr coveringTemplateState;
        [ComConversionLoss]
        public System.IntPtr usableTemplateState;
    }

    /// <summary>
    /// Same count-plus-pointer shape as the other list structs; on 64-bit the count is padded to 8
    /// bytes so that usersData sits at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), ComConversionLoss]
    public struct TemplateDataForUsers {
        public int count;
        [ComConversionLoss]
        public System.IntPtr usersData;
    }

    /// <summary>
    /// On 64-bit the name pointer takes 0 to 8, generation takes 8 to 12, and creationTime aligns
    /// to 16, for a 24-byte struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TemplateStageData {
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        public uint generation;
        public long creationTime;
    }

    /// <summary>
    /// Six consecutive BSTR fields, 48 bytes on 64-bit; each converts independently, and a null
    /// BSTR arrives as null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct UserDirectoryRecordCOM {
        [MarshalAs(UnmanagedType.BStr)]
        public string user_name;
        [MarshalAs(UnmanagedType.BStr)]
        public string domain_name;
        [MarshalAs(UnmanagedType.BStr)]
        public string local_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string locallow_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string local_br_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string locallow_br_appdata;
    }

    /// <summary>
    /// state (4 bytes) plus ProtectedState (12 bytes) ends at 16, which is already 8-aligned, so
    /// qualifier follows with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("8F80EF15-52F2-448C-88B9-548FD361E1D4")]
    public struct UserState {
        public UserStateType state;
        public ProtectedState ProtectedState;
        public StateQualifier qualifier;
        public int sbxStateHasError;
        public int sbxStateUnprotectedDefaultBrowser;
        public uint outlookAddinErrors;
        public int credentialProtectionUnsupportedDefaultBrowser;
        public int outlookCachedExchangeModeDisabled;
        public int officeRetiredSKUDetected;
        public int adobeRetiredSKUDetected;
    }

    /// <summary>
    /// The nested TemplateDataForUser keeps its two raw pointers, so converting this struct still
    /// leaves those targets unread.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("1FF05316-23B9-48EB-938A-86D3B25A0E87")]
    public struct UserStateBackgroundTemplatingQualifier {
        public OverallTemplateCreateData backupTemplateCreate;
        public LoadedTemplateInfo currentlyRunningTemplateInfo;
        public TemplateDataForUser currentUserData;
    }

    /// <summary>
    /// A long followed by a 4-byte enum, with Pack 8, pads out to 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("4403EF72-066C-46FD-BBFA-D8959E012D85")]
    public struct UserStateBlockedPermanentQualifier {
        public long startDateTime;
        public BlockedPermanentFlags reason;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("64B1A8CB-C237-4F9D-8AC4-19E879343A46")]
    public struct UserStateBlockedTransientQualifier {
        public long startDateTime;
        public BlockedTransientFlags reason;
    }

    /// <summary>
    /// The same 8-byte StateProgress layout as the other checking and pending qualifiers; only the
    /// type and GUID tell them apart.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("6D97E2E7-8DDE-44C8-834E-BBE67020FED1")]
    public struct UserStateCheckingMachineStatusQualifier {
        public StateProgress progress;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("9687BFE9-ACAB-4903-80E6-F5264F5FCC2E")]
    public struct UserStateCheckingRequirementQualifier {
        public StateProgress progress;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("076D6B6E-261C-456D-BDBA-D1AB78D67A28")]
    public struct UserStateCheckingTemplateQualifier {
        public StateProgress progress;
    }

    /// <summary>
    /// A single long, so the struct is 8 bytes, with the same layout as UserStateStoppedQualifier.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("FE24172D-67AC-44C3-B808-AAB39E68C32B")]
    public struct UserStateDisabledQualifier {
        public long startDateTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("451F649D-3218-48D0-BB5C-50C654740D75")]
    public struct UserStateForegroundTemplatingQualifier {
        public OverallTemplateCreateData state;
        public TemplateDataForUser currentUserData;
    }

    /// <summary>
    /// The long takes 0 to 8, and the nested 40-byte OverallTemplateCreateData aligns to 8 at
    /// offset 8, for a total of 48.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("DA0308FD-64A0-4B21-9056-0754998E5665")]
    public struct UserStateNoTemplateQualifier {
        public long startDateTime;
        public OverallTemplateCreateData lastTemplateCreateState;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4), Guid("C15EFE1D-7FA5-4BDA-9B7D-230CD5D63296")]
    public struct UserStatePendingAutoUpdatesQualifier {
        public StateProgress progress;
    }

    /// <summary>
    /// LoadedTemplateInfo follows the long at offset 8 and carries its own BSTR fields, which are
    /// converted along with this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("F86DD6FC-843F-43BE-9597-246FAD5D38C6")]
    public struct UserStateRunningQualifier {
        public long startDateTime;
        public LoadedTemplateInfo currentlyRunningTemplateInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8), Guid("68C22927-2944-49D6-8E8B-322C9B37D11E")]
    public struct UserStateStoppedQualifier {
        public long startDateTime;
    }

    /// <summary>
    /// Values 1 to 13 each get a second, shorter name, and 2 and 10 get a third, so ToString on
    /// these values may return any of their names.
    /// </summary>
    [Guid("5825EE81-9E50-4271-9A23-CD76BBC39C6E")]
    public enum UserStateType {
        UserStateUnknown = 0,
        UserStateRunning = 1,
        UserStateForegroundTemplating = 2,
        UserStateDisabled = 3,
        UserStateStopped = 4,
        UserStateBlockedPermanent = 5,
        UserStateBlockedTransient = 6,
        UserStateCheckingRequirement = 7,
        UserStateCheckingTemplate = 8,
        UserStateNoTemplate = 9,
        UserStateBackgroundTemplating = 10,
        UserStateCheckingMachineStatus = 11,
        UserStateRunningSuspended = 12,
        UserStatePendingAutoUpdates = 13,
        Unknown = UserStateUnknown,
        Running = UserStateRunning,
        ForegroundTemplating = UserStateForegroundTemplating,
        CreatingTemplateForeground = UserStateForegroundTemplating,
        Disabled = UserStateDisabled,
        Stopped = UserStateStopped,
        BlockedPermanent = UserStateBlockedPermanent,
        BlockedTransient = UserStateBlockedTransient,
        CheckingRequirement = UserStateCheckingRequirement,
        CheckingTemplate = UserStateCheckingTemplate,
        NoTemplate = UserStateNoTemplate,
        BackgroundTemplating = UserStateBackgroundTemplating,
        CreatingTemplateBackground = UserStateBackgroundTemplating,
        CheckingMachineStatus = UserStateCheckingMachineStatus,
        RunningSuspended = UserStateRunningSuspended,
        PendingAutoUpdates = UserStatePendingAutoUpdates,
    }

    /// <summary>
    /// Every value from 1 to 8 has an upper-case alias, and 2 has a third name Running, so
    /// name-based comparisons are unreliable.
    /// </summary>
    public enum VMBasicState {
        VMBasicStateUnknown = 0,
        VMBasicStateInit = 1,
        VMBasicStateRunning = 2,
        VMBasicStateRunningLowPriority = 3,
        VMBasicStateRunningCPUThrottling = 4,
        VMBasicStatePaused = 5,
        VMBasicStateSuspended = 6,
        VMBasicStateAborted = 7,
        VMBasicStateDestroyed = 8,
        VM_BASIC_STATE_INIT = VMBasicStateInit,
        VM_BASIC_STATE_RUNNING = VMBasicStateRunning,
        VM_BASIC_STATE_LOW_PRIORITY = VMBasicStateRunningLowPriority,
        VM_BASIC_STATE_THROTTLING = VMBasicStateRunningCPUThrottling,
        VM_BASIC_STATE_PAUSED = VMBasicStatePaused,
        VM_BASIC_STATE_SUSPENDED = VMBasicStateSuspended,
        VM_BASIC_STATE_ABORTED = VMBasicStateAborted,
        VM_BASIC_STATE_DESTROYED = VMBasicStateDestroyed,
        Running = VMBasicStateRunning,
    }

    /// <summary>
    /// Values 0 to 17 run as one contiguous sequence.
    /// </summary>
    public enum VMDetailState {
        VMDetailStateUnknown = 0,
        VMDetailStateInit = 1,
        VMDetailStateStandby = 2,
        VMDetailStateStandbyPaused = 3,
        VMDetailStateActive = 4,
        VMDetailStateInactiveVisible = 5,
        VMDetailStateInactiveInvisible = 6,
        VMDetailStatePaused = 7,
        VMDetailStatePreSuspended = 8,
        VMDetailStateSuspended = 9,
        VMDetailStatePrePause = 10,
        VMDetailStatePreSwapin = 11,
        VMDetailStatePreDelete = 12,
        VMDetailStateDeleted = 13,
        VMDetailStateDeletedPaused = 14,
        VMDetailStateDeletedSuspended = 15,
        VMDetailStatePreDestroyed = 16,
        VMDetailStateDestroyed = 17,
        // states 005 (BellaLia) tests for; not in this type library, appended after the last
        VMDetailStateReverting = 18,
        VMDetailStateAppContainerUpdate = 19,
        VMDetailStateStopping = 20,
    }

    /// <summary>
    /// Zero is VMPOOL_STATE_RUNNING, so a default or zero-initialized value reads as running.
    /// </summary>
    public enum VMPOOL_STATE {
        VMPOOL_STATE_RUNNING = 0,
        VMPOOL_STATE_UNUSED1 = 1,
        VMPOOL_STATE_MEMORY_SAVE_IDLE = 2,
        VMPOOL_STATE_MEMORY_SAVE_LOCKED = 3,
        VMPOOL_STATE_SUSPENDED = 4,
    }
    /// <summary>
    /// Zero is FILTER_FILE, so a default value selects the file filter.
    /// </summary>
    public enum _tagACCESS_DENIED_LIST_FILTER {
        FILTER_FILE = 0,
        FILTER_EXE = 1,
        FILTER_RECENT_LIST = 2,
    }
}
