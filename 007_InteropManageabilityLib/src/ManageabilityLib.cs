/*
 * Declares a managed proxy for a COM class identified by its CLSID: constructing it makes the
 * runtime create the registered COM object, and each method is an extern InternalCall with no
 * managed body, so every call is forwarded through the implemented interfaces to the native
 * object. Data moves only through parameters: BSTR strings, SAFEARRAYs converted to managed
 * arrays, enums, ints used as flags, and out values the native side fills. The events are extern
 * too, and attaching a handler goes through the notification event interface that the runtime ties
 * to the COM source interface named on the class. The managed class holds no fields, so any order
 * the native service needs between calls is not enforced here.
 */
namespace ManageabilityLib {
    
    
    /// <summary>
    /// The BrDeviceServicePerUser coclass.
    /// </summary>
    /// <remarks>BrDeviceServicePerUserClass is available via InterfaceType ClassInterfaceType.None</remarks>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("8BA86CF4-A50A-4651-B328-1C058454E568")]
    [System.Runtime.InteropServices.ComSourceInterfaces("ManageabilityLib.IBrDevicePerUserNotificationEvents\0\0")]
    public class BrDeviceServicePerUserClass : IBrDeviceServicePerUser, BrDeviceServicePerUser, IBrDevicePerUserNotificationEvents_Event {
        
        /// <summary>
        /// Returns the SID through a BSTR out parameter; the marshaler turns the native BSTR into a
        /// managed string and frees the native copy, so the caller gets an ordinary string with
        /// nothing to release.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetUserSid([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string userSid);
        
        /// <summary>
        /// The enum comes back as the raw underlying integer the native side wrote, and the managed
        /// side does no check, so a value outside the declared UserState members can still arrive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetStatus(out UserState UserState);
        
        /// <summary>
        /// Like most yes/no queries in this class, the answer is an int rather than a bool, so no
        /// bool conversion takes place and the caller receives the raw 32-bit value to read as zero
        /// or nonzero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsvSentryRunning(out int isRunning);
        
        /// <summary>
        /// Takes no input and answers for the calling context only; there is no overload taking a
        /// user SID, unlike the template query further down.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsUserProtected(out int isProtected);
        
        /// <summary>
        /// The [In] mark on options only tells the marshaler not to copy it back after the call;
        /// stats is written by the native side and is the only thing the method returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetApplicationStats([System.Runtime.InteropServices.In()] ApplicationStatsOptions options, out ApplicationStats stats);
        
        /// <summary>
        /// Active and cumulative statistics come from two separate calls, so two readings are taken
        /// at different moments and need not agree with each other.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetActiveVMStats(out ActiveVMStats stats);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetCumulativeVMStats(out CumulativeVMStats stats);
        
        /// <summary>
        /// Fetching the current actions and reporting a result through SetActionResult are
        /// independent calls; this class keeps no record of what was handed out, so linking a
        /// result to its action rests on the data inside the result value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentActions(out ManagementAgentActionsList actionsLength);
        
        /// <summary>
        /// The result goes in only, and nothing comes back but the call's own success or failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetActionResult([System.Runtime.InteropServices.In()] ManagementAgentActionResult result);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetLicenseInformation(out LicenseInformation result);
        
        /// <summary>
        /// The fingerprint arrives as a BSTR converted to a managed string, in the same way as
        /// GetUserSid.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetLicenseFingerprint([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string fingerprint);
        
        /// <summary>
        /// The key is copied into a temporary BSTR that the marshaler frees once the call returns,
        /// so the managed string stays untouched and can be reused.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AddLicenseKey([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string key);
        
        /// <summary>
        /// Stop, Start and Restart take no arguments and return nothing, so a caller that needs the
        /// resulting state has to query it afterwards, for example with GetStatus.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Stop();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Start();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Restart();
        
        /// <summary>
        /// Takes force as an int flag, a reason string and an unsigned categories value;
        /// RequestReinitUser below has the same reason and categories parameters and differs only
        /// by lacking the force flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RequestReinitMachine([System.Runtime.InteropServices.In()] int force, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string reason, [System.Runtime.InteropServices.In()] uint categories);
        
        /// <summary>
        /// The categories parameter has the same uint type as in RequestReinitMachine and the
        /// override calls further down, so the same kind of value can be passed to each.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RequestReinitUser([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string reason, [System.Runtime.InteropServices.In()] uint categories);
        
        /// <summary>
        /// Returns only the overall template data; the two methods after it add per-user data, one
        /// for a given SID and one for all users.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetOverallTemplateCreateState(out OverallTemplateCreateData templateCreateData);
        
        /// <summary>
        /// The userSid string has the same form GetUserSid returns, so the two calls can be chained
        /// to ask about the current user.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetOverallUserTemplateCreateState([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string userSid, out OverallTemplateCreateData templateCreateData);
        
        /// <summary>
        /// Fills both the overall data and the per-user data in one round trip, rather than two
        /// separate calls whose results could be taken at different times.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetOverallAndUserTemplateCreateState(out OverallTemplateCreateData templateCreateData, out TemplateDataForUsers usersData);
        
        /// <summary>
        /// Returns a list of template create states rather than one summary value, so the caller
        /// iterates it to see each request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GiveOverallTemplateProgress(out TemplateCreateStateList templateRequests);
        
        /// <summary>
        /// Takes a reason string and returns nothing; the effect can be checked afterwards with
        /// GiveOverallTemplateProgress.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CancelAllTemplateRequests([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string reason);
        
        /// <summary>
        /// Reports the answer as an int flag, read as zero or nonzero like the other queries.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsUsableTemplateAvailable(out int usableTemplateAvailable);
        
        /// <summary>
        /// Takes no arguments; unlike Disable further down it carries no reason string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Enable();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void EnableAndStart();
        
        /// <summary>
        /// The request type is an enum passed by value and marked [In], so it is not copied back
        /// after the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Activate([System.Runtime.InteropServices.In()] ActivationRequestType requestType);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void WakeFromPassiveState();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void BaseEditionFallback();
        
        /// <summary>
        /// Takes a reason string; DisableWithoutEvent below takes none, and its name is the only
        /// thing shown that separates the two.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Disable([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string reason);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DisableWithoutEvent();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsvSentryEnabled(out int enabled);
        
        /// <summary>
        /// The version arrives as a managed string converted from a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetSecureBrowserVersion([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string version);
        
        /// <summary>
        /// The url is passed straight through as a BSTR; nothing on the managed side checks its
        /// format.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void LaunchSecureBrowser([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string url);
        
        /// <summary>
        /// Creation and completion of a download are reported as two calls with the same url and
        /// file pair, and that pair is the only thing shown here that ties the two calls to one
        /// download.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void BrowserDownloadCreated([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string url, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string file);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void BrowserDownloadComplete([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string url, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string file);
        
        /// <summary>
        /// Takes a single enum value and returns one capabilities result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void FindDeviceCapabilities([System.Runtime.InteropServices.In()] KryptonDeviceCapabilitiesType type, out KryptonDeviceCapabilities device_capabilities);
        
        /// <summary>
        /// Takes a plain int instead of the enum used by FindDeviceCapabilities, so the managed
        /// side checks nothing about which values are passed and still returns a single
        /// capabilities result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void FindMultipleDeviceCapabilities([System.Runtime.InteropServices.In()] int types, out KryptonDeviceCapabilities device_capabilities);
        
        /// <summary>
        /// The VM is chosen by name and the executable by string; the two options are bool instead
        /// of the int flags used elsewhere, so they go through the runtime's bool marshaling rather
        /// than being passed as raw integers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ExecCommandInUCVM([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string vm_name, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string executable, [System.Runtime.InteropServices.In()] bool hidden_process, [System.Runtime.InteropServices.In()] bool asSystemUser);
        
        /// <summary>
        /// ComAliasName keeps the type library's name for the filter type; filter and num_records
        /// are passed straight through, so any limit on the number of records returned is applied,
        /// if at all, by the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetReadDeniedRecordList([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.ComAliasName("ManageabilityLib.ACCESS_DENIED_LIST_FILTER")] ACCESS_DENIED_LIST_FILTER filterType, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string filter, [System.Runtime.InteropServices.In()] int num_records, out FileAccessDeniedRecordList record_list);
        
        /// <summary>
        /// Unlike most methods here, its parameter carries no [In] mark; for a parameter passed by
        /// value that makes no difference, since such parameters are marshaled in only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetVMPoolState(VMPOOL_STATE state);
        
        /// <summary>
        /// Both ids are plain ints passed by value, with no range check on the managed side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RequestDeveloperTool(int vmId, int requestid);
        
        /// <summary>
        /// HardEnable and HardDisable, and the host component pair after them, are argument-less
        /// enable and disable calls; this class does not track which of each pair was called last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void HardEnable();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void HardDisable();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void EnableHostComponents();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DisableHostComponents();
        
        /// <summary>
        /// Add and Remove are separate calls taking the same uint categories type as the reinit
        /// requests; no list of categories is kept in this class between calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AddOverridePausedTemplateRequestCategories([System.Runtime.InteropServices.In()] uint categories);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RemoveOverridePausedTemplateRequestCategories([System.Runtime.InteropServices.In()] uint categories);
        
        /// <summary>
        /// Takes no arguments, so the set of categories it acts on is not passed here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ResumePausedTemplateCreateRequests();
        
        /// <summary>
        /// Returns one directory record for the current user through an out parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentUserDirectory(out UserDirectoryRecordCOM user_dir);
        
        /// <summary>
        /// ReopenVMLogForAll, RescanMachineSpec and UninstallOldVersionsNow take no arguments and
        /// report nothing beyond the call's own success or failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ReopenVMLogForAll();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RescanMachineSpec();
        
        /// <summary>
        /// The vmId is a plain int, the same type RequestDeveloperTool uses to name a VM.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CreateLavaTrace(int vmId);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UninstallOldVersionsNow();
        
        /// <summary>
        /// Any int is accepted here; which levels are meaningful is decided by the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetLogLevelConfig(int level);
        
        /// <summary>
        /// Takes the host app and the guest app as strings and returns a path through a BSTR out;
        /// GetAppPackPath below has exactly the same argument shape.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetAppInstallPath([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string app, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string guest_app, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string app_install_path);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetAppPackPath([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string app, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string guest_app, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string app_pack_path);
        
        /// <summary>
        /// Properties are read by name through one getter per value type: string here, then int
        /// flag, int and string list; nothing in this class converts between them, so the getter
        /// must match how the property is stored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetPropertyString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string value);
        
        /// <summary>
        /// Returns the flag as an int, so the getter and SetPropertyBoolean both use int rather
        /// than bool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetPropertyBoolean([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetPropertyInteger([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, out int value);
        
        /// <summary>
        /// The SAFEARRAY of BSTR is converted into a managed string array with one element per
        /// entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetPropertyStringList([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_BSTR)] out string[] value);
        
        /// <summary>
        /// From here on, each query takes only an out int and reports one condition, read as zero
        /// or nonzero; several related flags are read in separate calls and so may reflect
        /// different moments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsEnterpriseProduct(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProProduct(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProTrialProduct(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProKodiakProduct(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProDaasProduct(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsManagedUser(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsCommonController(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsHPTestMachine(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsHPConsumerMachine(out int value);
        
        /// <summary>
        /// GetIsProductActivated and the combined check after it are separate calls, so their two
        /// answers are not read atomically together.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProductActivated(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsProductActivatedAndFirstInitDone(out int value);
        
        /// <summary>
        /// Passive state, waking from passive, and whether waking is allowed are three separate
        /// reads; a caller combining them may see values from different moments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsIsolationPassive(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsIsolationWakingFromPassive(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetAllowWakeIsolationFromPassive(out int value);
        
        /// <summary>
        /// The url is passed in as a BSTR and the answer returned as an int flag; the managed side
        /// does not parse or check the url.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetServerUrlValidity([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string url, out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsvSentryEnabledByPolicy(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsSecureViewButtonAllowed(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsSecureViewButtonEnabled(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetShouldShowWelcomeDialog(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetShouldShowUserOptIn(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetShouldShowSecureDocumentsIntro(out int value);
        
        /// <summary>
        /// Each setter takes the property name, the value and an is_administrator_only int flag;
        /// the value type must match the getter that will read it back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetPropertyString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string value, [System.Runtime.InteropServices.In()] int is_administrator_only);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetPropertyBoolean([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] int value, [System.Runtime.InteropServices.In()] int is_administrator_only);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetPropertyInteger([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] int value, [System.Runtime.InteropServices.In()] int is_administrator_only);
        
        /// <summary>
        /// Replaces the whole list in one call; the managed array is converted into a SAFEARRAY of
        /// BSTR for the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetPropertyStringList([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_BSTR)] string[] value, [System.Runtime.InteropServices.In()] int is_administrator_only);
        
        /// <summary>
        /// Edits the list one item at a time instead of replacing it as SetPropertyStringList does;
        /// ignore_duplicates is an int flag passed through without checking.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AddToPropertyStringList([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string value, [System.Runtime.InteropServices.In()] int ignore_duplicates);
        
        /// <summary>
        /// Removes one value by name; no flag is given for the case where the value is absent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RemoveFromPropertyStringList([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// Takes the same property name used by the getters and setters and reports an int flag for
        /// it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void PropertyIsConfiguredByPolicy([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, out int is_policy);
        
        /// <summary>
        /// Reads a named value as a string through its own method, separate from GetPropertyString.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetBRMProperty([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string value);
        
        /// <summary>
        /// This and the two queries after it each report one condition as an out int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void HasRetrievedPolicy(out int has_retrieved_policy);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void HasBrLicensePresent(out int has_br_license_present);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ShouldDisableIsolationForIncompatibleProducts(out int Disable);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsAXSecureBootRequired(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsAXBIncompatible(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsAXEspWriteFailed(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void HasRequiredWebView2Runtime(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsRetailDemoMode(out int value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetIsToastNotificationAllowed(out int value);
        
        /// <summary>
        /// The contents arrive as a byte array converted from a SAFEARRAY of VT_UI1, so the whole
        /// file is returned in one array and memory use grows with its size.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ReadScrambledFile([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string filename, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_UI1)] out byte[] contents);
        
        /// <summary>
        /// Takes a path string and an opted_only int flag, both passed straight through.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ReportThreatFromFiles([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string xevts_path, [System.Runtime.InteropServices.In()] int opted_only);
        
        /// <summary>
        /// Takes a directory path as its only input and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void PruneRetainedThreats([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string dir_path);
        
        /// <summary>
        /// Takes a file URL spec string and returns the answer as an int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsFileURLTrusted([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string file_url_spec, out int is_trusted);
        
        /// <summary>
        /// Takes a SHA-256 hash as a string and an int reason, and returns a name through a BSTR
        /// out; the hash format is not checked on the managed side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetThreatName([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string hash_sha256, [System.Runtime.InteropServices.In()] int reason, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string name);
        
        /// <summary>
        /// Takes a file extension string and returns an int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CanExtensionBeOpenedInuVM([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string file_ext, out int can_open_in_ucvm);
        
        /// <summary>
        /// Both the hash and the file path are passed as BSTR strings with no managed-side checks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void OpenSureSenseQuarantineFileInUCVM([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Hash, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string OriginalFilePath);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsOutlookUnsupported(out int unsupported);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsOfficeRetired(out int retired);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IsAdobeRetired(out int retired);
        
        /// <summary>
        /// The SAFEARRAY of VT_I8 becomes a long array, so each LUID is one 64-bit value in the
        /// same form GetCurrentGpuLuid returns, and the current one can be found in the list by
        /// plain equality.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetUsableGpuLuids([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_I8)] out long[] luids);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentGpuLuid(out long luid);
        
        /// <summary>
        /// Declared extern: adding or removing a handler goes through the event interface this
        /// class implements, which the runtime links to the COM source interface named on the
        /// class, and handlers run when the native object raises the event.
        /// </summary>
        public virtual extern event IBrDevicePerUserNotificationEvents_StateChangedEventHandler StateChanged;
        
        /// <summary>
        /// Its name matches GetCurrentActions and SetActionResult, but nothing in this class links
        /// the event to those calls.
        /// </summary>
        public virtual extern event IBrDevicePerUserNotificationEvents_DoActionsEventHandler DoActions;
        
        /// <summary>
        /// Reconnected and Disconnected are separate events and this class keeps no connection
        /// state, so a caller tracking connection status has to record it from its own handlers.
        /// </summary>
        public virtual extern event IBrDevicePerUserNotificationEvents_ReconnectedEventHandler Reconnected;
        
        public virtual extern event IBrDevicePerUserNotificationEvents_DisconnectedEventHandler Disconnected;
    }
}
