/*
 * Declares, for .NET callers, the layout of a native COM interface serving one user's device
 * service: status, statistics and license queries, start, stop, enable and disable controls,
 * template-create requests, named property getters and setters, and threat and file checks. No
 * method has a managed body; the runtime forwards each call through COM interop to the native
 * object the caller holds. Results come back through out parameters, because the native return
 * slot carries only the HRESULT. A failing HRESULT becomes a managed exception instead.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ManageabilityLib
{
  /// <summary>
  /// ComImport with this Guid binds the interface to the native IID rather than to a managed
  /// implementation. InterfaceIsIUnknown means each method is reached by its vtable slot, counted
  /// in declaration order after the three IUnknown slots. Inserting, removing or reordering any
  /// method here would send every later call to the wrong native function.
  /// </summary>
  [ComImport]
  [Guid("519397AC-BF12-48E3-A90C-1D0B465200C5")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IBrDeviceServicePerUser
  {
    /// <summary>
    /// InternalCall with no body leaves the call to the runtime's COM stub. PreserveSig is not set,
    /// so a failing HRESULT is thrown as an exception and the out value is not delivered. The
    /// native side allocates the out BSTR; the marshaler copies it into a managed string and frees
    /// the native copy.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetUserSid([MarshalAs(UnmanagedType.BStr)] out string userSid);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetStatus(out UserState UserState);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsvSentryRunning(out int isRunning);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsUserProtected(out int isProtected);

    /// <summary>
    /// options is marshaled inward only. stats is filled on the native side and copied out, so the
    /// managed struct layout must match the native one field for field.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetApplicationStats([In] ApplicationStatsOptions options, out ApplicationStats stats);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetActiveVMStats(out ActiveVMStats stats);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetCumulativeVMStats(out CumulativeVMStats stats);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetCurrentActions(out ManagementAgentActionsList actionsLength);

    /// <summary>
    /// The [In] result is copied to the native side only; any change the callee makes to it is not
    /// copied back.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetActionResult([In] ManagementAgentActionResult result);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetLicenseInformation(out LicenseInformation result);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetLicenseFingerprint([MarshalAs(UnmanagedType.BStr)] out string fingerprint);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void AddLicenseKey([In] [MarshalAs(UnmanagedType.BStr)] string key);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Stop();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Start();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Restart();

    /// <summary>
    /// force is an int rather than a bool, and categories an unsigned 32-bit value. reason is
    /// turned into a temporary BSTR that lives only for the duration of the call.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void RequestReinitMachine([In] int force, [In] [MarshalAs(UnmanagedType.BStr)] string reason, [In] uint categories);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void RequestReinitUser([In] [MarshalAs(UnmanagedType.BStr)] string reason, [In] uint categories);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetOverallTemplateCreateState(out OverallTemplateCreateData templateCreateData);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetOverallUserTemplateCreateState([In] [MarshalAs(UnmanagedType.BStr)] string userSid, out OverallTemplateCreateData templateCreateData);

    /// <summary>
    /// Both structures are written by the same call, so a caller gets the overall and per-user data
    /// from a single native read. If the call fails, neither value is returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetOverallAndUserTemplateCreateState(out OverallTemplateCreateData templateCreateData, out TemplateDataForUsers usersData);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GiveOverallTemplateProgress(out TemplateCreateStateList templateRequests);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void CancelAllTemplateRequests([In] [MarshalAs(UnmanagedType.BStr)] string reason);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsUsableTemplateAvailable(out int usableTemplateAvailable);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Enable();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void EnableAndStart();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Activate([In] ActivationRequestType requestType);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void WakeFromPassiveState();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void BaseEditionFallback();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void Disable([In] [MarshalAs(UnmanagedType.BStr)] string reason);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void DisableWithoutEvent();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsvSentryEnabled(out int enabled);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetSecureBrowserVersion([MarshalAs(UnmanagedType.BStr)] out string version);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void LaunchSecureBrowser([In] [MarshalAs(UnmanagedType.BStr)] string url);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void BrowserDownloadCreated([In] [MarshalAs(UnmanagedType.BStr)] string url, [In] [MarshalAs(UnmanagedType.BStr)] string file);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void BrowserDownloadComplete([In] [MarshalAs(UnmanagedType.BStr)] string url, [In] [MarshalAs(UnmanagedType.BStr)] string file);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void FindDeviceCapabilities([In] KryptonDeviceCapabilitiesType type, out KryptonDeviceCapabilities device_capabilities);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void FindMultipleDeviceCapabilities([In] int types, out KryptonDeviceCapabilities device_capabilities);

    /// <summary>
    /// hidden_process and asSystemUser carry no MarshalAs, so they use the default marshaling for
    /// COM interface calls, a 2-byte VARIANT_BOOL. The int flags elsewhere in this interface are
    /// passed as raw 4-byte values instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ExecCommandInUCVM([In] [MarshalAs(UnmanagedType.BStr)] string vm_name, [In] [MarshalAs(UnmanagedType.BStr)] string executable, [In] bool hidden_process, [In] bool asSystemUser);

    /// <summary>
    /// ComAliasName only records the type-library alias in metadata and does not change marshaling.
    /// num_records is a plain int sent in; the record list comes back as a struct filled by the
    /// callee.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetReadDeniedRecordList([In] [ComAliasName("ManageabilityLib.ACCESS_DENIED_LIST_FILTER")] ACCESS_DENIED_LIST_FILTER filterType, [In] [MarshalAs(UnmanagedType.BStr)] string filter, [In] int num_records, out FileAccessDeniedRecordList record_list);

    /// <summary>
    /// Although it has no [In] attribute, a by-value parameter is still marshaled inward only. The
    /// same holds for the two ints of the next method.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetVMPoolState(VMPOOL_STATE state);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void RequestDeveloperTool(int vmId, int requestid);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void HardEnable();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void HardDisable();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void EnableHostComponents();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void DisableHostComponents();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void AddOverridePausedTemplateRequestCategories([In] uint categories);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void RemoveOverridePausedTemplateRequestCategories([In] uint categories);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void ResumePausedTemplateCreateRequests();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetCurrentUserDirectory(out UserDirectoryRecordCOM user_dir);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void ReopenVMLogForAll();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void RescanMachineSpec();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void CreateLavaTrace(int vmId);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void UninstallOldVersionsNow();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetLogLevelConfig(int level);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetAppInstallPath([In] [MarshalAs(UnmanagedType.BStr)] string app, [In] [MarshalAs(UnmanagedType.BStr)] string guest_app, [MarshalAs(UnmanagedType.BStr)] out string app_install_path);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetAppPackPath([In] [MarshalAs(UnmanagedType.BStr)] string app, [In] [MarshalAs(UnmanagedType.BStr)] string guest_app, [MarshalAs(UnmanagedType.BStr)] out string app_pack_path);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetPropertyString([In] [MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.BStr)] out string value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetPropertyBoolean([In] [MarshalAs(UnmanagedType.BStr)] string name, out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetPropertyInteger([In] [MarshalAs(UnmanagedType.BStr)] string name, out int value);

    /// <summary>
    /// The out SAFEARRAY of BSTRs is converted element by element into a new managed string array.
    /// The marshaler then releases the native array.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetPropertyStringList([In] [MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsEnterpriseProduct(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProProduct(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProTrialProduct(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProKodiakProduct(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProDaasProduct(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsManagedUser(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsCommonController(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsHPTestMachine(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsHPConsumerMachine(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProductActivated(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsProductActivatedAndFirstInitDone(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsIsolationPassive(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsIsolationWakingFromPassive(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetAllowWakeIsolationFromPassive(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetServerUrlValidity([In] [MarshalAs(UnmanagedType.BStr)] string url, out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsvSentryEnabledByPolicy(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsSecureViewButtonAllowed(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsSecureViewButtonEnabled(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetShouldShowWelcomeDialog(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetShouldShowUserOptIn(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetShouldShowSecureDocumentsIntro(out int value);

    /// <summary>
    /// is_administrator_only is a raw int sent with every setter in this group, so each write
    /// states its own value for it. No setter relies on a default.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPropertyString([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] [MarshalAs(UnmanagedType.BStr)] string value, [In] int is_administrator_only);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPropertyBoolean([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] int value, [In] int is_administrator_only);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPropertyInteger([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] int value, [In] int is_administrator_only);

    /// <summary>
    /// The managed string array is converted into a temporary SAFEARRAY of BSTRs for the call, so
    /// every element must be a string the marshaler can convert.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPropertyStringList([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] value, [In] int is_administrator_only);

    /// <summary>
    /// ignore_duplicates is passed as an int to the native side, which decides what happens when
    /// value is already in the list.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void AddToPropertyStringList([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] [MarshalAs(UnmanagedType.BStr)] string value, [In] int ignore_duplicates);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void RemoveFromPropertyStringList([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] [MarshalAs(UnmanagedType.BStr)] string value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void PropertyIsConfiguredByPolicy([In] [MarshalAs(UnmanagedType.BStr)] string name, out int is_policy);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetBRMProperty([In] [MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.BStr)] out string value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void HasRetrievedPolicy(out int has_retrieved_policy);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void HasBrLicensePresent(out int has_br_license_present);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void ShouldDisableIsolationForIncompatibleProducts(out int Disable);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsAXSecureBootRequired(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsAXBIncompatible(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsAXEspWriteFailed(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void HasRequiredWebView2Runtime(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsRetailDemoMode(out int value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetIsToastNotificationAllowed(out int value);

    /// <summary>
    /// The SAFEARRAY of VT_UI1 is copied into a new managed byte array, so the caller owns contents
    /// independently of the native buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ReadScrambledFile([In] [MarshalAs(UnmanagedType.BStr)] string filename, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] out byte[] contents);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void ReportThreatFromFiles([In] [MarshalAs(UnmanagedType.BStr)] string xevts_path, [In] int opted_only);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void PruneRetainedThreats([In] [MarshalAs(UnmanagedType.BStr)] string dir_path);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsFileURLTrusted([In] [MarshalAs(UnmanagedType.BStr)] string file_url_spec, out int is_trusted);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetThreatName([In] [MarshalAs(UnmanagedType.BStr)] string hash_sha256, [In] int reason, [MarshalAs(UnmanagedType.BStr)] out string name);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void CanExtensionBeOpenedInuVM([In] [MarshalAs(UnmanagedType.BStr)] string file_ext, out int can_open_in_ucvm);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void OpenSureSenseQuarantineFileInUCVM([In] [MarshalAs(UnmanagedType.BStr)] string Hash, [In] [MarshalAs(UnmanagedType.BStr)] string OriginalFilePath);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsOutlookUnsupported(out int unsupported);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsOfficeRetired(out int retired);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void IsAdobeRetired(out int retired);

    /// <summary>
    /// Each 64-bit element of the SAFEARRAY of VT_I8 becomes one long. The next method returns a
    /// single long directly, with no array wrapping.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetUsableGpuLuids([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I8)] out long[] luids);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetCurrentGpuLuid(out long luid);
  }
}
