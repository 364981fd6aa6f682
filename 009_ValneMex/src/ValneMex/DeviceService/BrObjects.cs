using ValneMex.Properties;
using ManageabilityLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValneMex
{
    // BrMicroVMInfoRuntimeStats

    public class BrMicroVMInfoRuntimeStats
    {
        public int Count { get; private set; }
        public List<BrMicroVMInfoRuntimeStat> Stats { get; private set; }
        public BrMicroVMInfoRuntimeStats(MicroVMInfoRuntimeStats runtimeStats)
        {
            Count = runtimeStats.count;
            Stats = new List<BrMicroVMInfoRuntimeStat>();

            int size = Marshal.SizeOf(typeof(MicroVMInfoRuntimeStat));
            if (runtimeStats.stats != IntPtr.Zero)
            {
                for (int i = 0; i < runtimeStats.count; ++i)
                {
                    MicroVMInfoRuntimeStat s = (MicroVMInfoRuntimeStat)Marshal.PtrToStructure(
                        new IntPtr(runtimeStats.stats.ToInt64() + (size * i)), typeof(MicroVMInfoRuntimeStat));
                    Stats.Add(new BrMicroVMInfoRuntimeStat(s));
                }
            }            
        }

        private object Find(string name) => Stats.Find((elem) => elem.Name == name)?.Value;

        public long FindInt64(string name)
        {
            object o = Find(name);
            if (o is int) return (int)o;
            if (o is long) return (long)o;
            if (o != null) Log.Verbose($"Unable to read '{name}' of type '{o.GetType()}' as Int64");
            return 0;
        }

        public double FindDouble(string name)
        {
            object o = Find(name);
            if (o is double) return (double)o;
            if (o != null) Log.Verbose($"Unable to read '{name}' of type '{o.GetType()}' as Double");
            return 0;
        }

        public string FindStr(string name)
        {
            object o = Find(name);
            if (o is string) return (string)o;
            if (o != null) Log.Verbose($"Unable to read '{name}' of type '{o.GetType()}' as string");
            return "";
        }
    }

    public class BrMicroVMInfo
    {
        // Members

        public long ActiveAppId { get; private set; }
        public BrMicroVMInfoRuntimeStats RuntimeStats { get; private set; }
        public string Stage1TemplateName { get; private set; }
        public string Stage2TemplateName { get; private set; }
        public VMBasicState BasicState { get; private set; }
        public VMDetailState DetailState { get; private set; }
        public bool IsIdle { get; private set; }
        public TimeSpan FirstActivationTimeSpan { get; private set; }
        public TimeSpan LastActivationTimeSpan { get; private set; }
        public long Id { get; private set; }
        public string Name { get; private set; }
        public BralaraNetworkContainmentType NetworkStatus { get; private set; }
        public bool Suspicious { get; private set; }
        public int Score { get; private set; }
        public bool Protected { get; private set; }

        // Constructors

        public BrMicroVMInfo(MicroVMInfo info)
        {
            ActiveAppId = info.activeAppId;
            RuntimeStats = new BrMicroVMInfoRuntimeStats(info.runtimeStats);
            Stage1TemplateName = info.stage1TemplateName;
            Stage2TemplateName = info.stage2TemplateName;
            BasicState = info.VMBasicState;
            DetailState = info.VMDetailState;
            IsIdle = (info.vmFirstActivationElapsedMs == 0);
            FirstActivationTimeSpan = TimeSpan.FromMilliseconds(info.vmFirstActivationElapsedMs);
            LastActivationTimeSpan = TimeSpan.FromMilliseconds(info.vmLastActivationElapsedMs);
            Id = info.vmId;
            Name = info.vmName;
            NetworkStatus = info.vmNetworkStatus;
            Suspicious = info.suspicious != 0;
            Score = info.score;
            Protected = info.isProtected != 0;
        }
        
        public override string ToString()
        {
            string s = "[";
            s += "ActiveAppId: " + ActiveAppId;
            s += ", BasicState: " + BasicState;
            s += ", DetailState: " + DetailState;
            s += ", FirstActivationSpan: " + FirstActivationTimeSpan.TotalMilliseconds;
            s += ", Id: " + Id;
            s += ", Name: " + Name;
            s += ", NetworkStatus: " + NetworkStatus;
            s += ", Score: " + Score;
            return base.ToString() + s + "]";
        }
    }

    public class BrManagementAgentAction
    {
        // BrMaActionImportance

        public enum Importance
        {
            Minor = 0,
            Major = 1,
            Critical = 2
        }

        // MaActionPriority

        private static readonly int kCriticalPriority = 60;
        private static readonly int kMajorPriority = 40;

        // Members

        public ManagementAgentActionType Action { get; private set; }
        public int TemplateBlockedCreationErrorCode { get; private set; } = 0;
        public List<BlockedPermanentFlags> TemplateBlockedPermanentReasons { get; private set; } = null;
        public List<BlockedTransientFlags> TemplateBlockedTransientReasons { get; private set; } = null;

        // Constructors

        public BrManagementAgentAction(ManagementAgentAction action)
        {
            Action = action.action;
            if (Action == ManagementAgentActionType.TemplateCreationBlocked)
            {
                MgmtActionTmplCreateBlockedQualifier q = action.qualifier.tmplCreateBlocked;
                TemplateBlockedCreationErrorCode = q.blockedExtendedError.CreationErrorCode;
                TemplateBlockedPermanentReasons = BlockedFlags.GetOrderedBlockedPermanentReasons(q.blockedExtendedError.BlockedPermanentFlags);
                TemplateBlockedTransientReasons = BlockedFlags.GetOrderedBlockedTransientReasons(q.blockedExtendedError.BlockedTransientFlags);
            }
        }
        public BrManagementAgentAction(BrManagementAgentAction a)
        {
            Action = a.Action;
            TemplateBlockedCreationErrorCode = a.TemplateBlockedCreationErrorCode;
            TemplateBlockedPermanentReasons = a.TemplateBlockedPermanentReasons;
            TemplateBlockedTransientReasons = a.TemplateBlockedTransientReasons;
        }

        public bool Matches(BrManagementAgentAction other)
        {
            if (other.Action != Action) return false;
            if (Action == ManagementAgentActionType.TemplateCreationBlocked)
            {
                if (!TemplateBlockedPermanentReasons.SequenceEqual(other.TemplateBlockedPermanentReasons)) return false;
                if (!TemplateBlockedTransientReasons.SequenceEqual(other.TemplateBlockedTransientReasons)) return false;
            }
            return true;
        }

        // Methods

        public static int GetPriority(ManagementAgentActionType a)
        {
            switch (a)
            {
                case ManagementAgentActionType.RequestRestart:
                case ManagementAgentActionType.TemplateCreationBlocked:
                    return kCriticalPriority;
                case ManagementAgentActionType.InformTechnicalSupport:
                    return -1;
            }
            return 0;
        }
        public int GetPriority() { return GetPriority(Action); }

        public Importance GetImportance()
        {
            int priority = GetPriority();
            if (priority >= kCriticalPriority) return Importance.Critical;
            if (priority >= kMajorPriority) return Importance.Major;
            return Importance.Minor;
        }

        public override string ToString()
        {
            string s = "[";
            s += "Action: " + Action;
            return base.ToString() + s + "]";
        }

        public static bool ListContains(List<BrManagementAgentAction> actions, ManagementAgentActionType t)
        {
            if (actions == null) return false;
            return actions.Exists((BrManagementAgentAction a) => { return a.Action == t; });
        }
    }

    public class BrKryptonDeviceCapabilities
    {
        public ReadOnlyCollection<SystemInfoEntry> SystemInfoList { get; private set; }

        public BrKryptonDeviceCapabilities(KryptonDeviceCapabilities caps)
        {
            SystemInfo info = new SystemInfo();

            // Extra info, fetched once and cached
            if (mExtraInfo == null)
                mExtraInfo = info.FetchExtraInfo();

            List<SystemInfoEntry> infoList = new List<SystemInfoEntry>();
            infoList.AddRange(mExtraInfo);
            infoList.AddRange(info.GetSystemInfoEntries(caps));

            SystemInfoList = new ReadOnlyCollection<SystemInfoEntry>(infoList);
        }

        private static List<SystemInfoEntry> mExtraInfo = null;
    }

    public class BrUserDirectoryRecord
    {
        public string UserName { get; private set; }
        public string DomainName { get; private set; }
        public string LocalAppData { get; private set; }
        public string LocalLowAppData { get; private set; }
        public string LocalBrAppData { get; private set; }
        public string LocalLowBrAppData { get; private set; }

        public BrUserDirectoryRecord(UserDirectoryRecordCOM record)
        {
            UserName = record.user_name;
            DomainName = record.domain_name;
            LocalAppData = record.local_appdata;
            LocalLowAppData = record.locallow_appdata;
            LocalBrAppData = record.local_br_appdata;
            LocalLowBrAppData = record.locallow_br_appdata;
        }
    }

    public abstract class BrUserState
    {
        // Members

        protected string mOverrideStatusString = null;
        protected string mOverrideHelpString = null;

        public TrayStateType TrayUIState { get; protected set; }
        public UserStateType DeviceState { get; protected set; }
        public ProtectionMode BrowsingProtected { get; protected set; }
        public ProtectionMode DocsProtected { get; protected set; }
        public bool AllSafe { get; protected set; }
        public bool AllProtected { get; protected set; }
        public bool IsDisabled { get; protected set; }
        public bool NeedsReboot { get; protected set; }
        public BrTemplateCreationStatus LastUserTemplateStatus { get; protected set; }
        public UserTemplateState CurrentUserTemplateState { get; protected set; }
        public InitializationState InitState { get; protected set; }
        public string CurrentStatusString { get { return mOverrideStatusString ?? StatusString; } set { mOverrideStatusString = value; } }
        public bool IsHidingTemporaryState { get { return mOverrideStatusString != null; } }
        public string CurrentHelpString { get { return mOverrideHelpString ?? HelpString; } set { mOverrideHelpString = value; } }
        public virtual void RefreshStrings() { }
        public bool CurrentUserInitialized { get { return CurrentUserTemplateState == UserTemplateState.UsableTemplate; } }

        public string InitializedString
        {
            get
            {
                if (InitState == InitializationState.Unknown) return Resources.Unknown;
                if (InitState == InitializationState.InitializingCurrentUser ||
                    InitState == InitializationState.InitializingOtherUser)
                {
                    return Resources.InitLabel_Initializing;
                }
                if (CurrentUserInitialized) return Resources.InitLabel_Initialized;
                return Resources.InitLabel_NotInitialized;
            }
        }

        public abstract string StatusString { get; }
        public abstract string HelpString { get; }
        public abstract bool Temporary { get; }

        // Combines the browsing and docs protection modes, with the "highest"
        // (ie. the most dangerous) taking precedence if they differ.
        public ProtectionMode ProtectionModeCombined
        {
            get
            {
                List<ProtectionMode> combined = new List<ProtectionMode>();
                combined.Add(BrowsingProtected);
                combined.Add(DocsProtected);

                ProtectionMode comb = ProtectionMode.Protected;
                foreach (ProtectionMode m in combined)
                {
                    if (ProtectionModeDisplayPriority(m) > ProtectionModeDisplayPriority(comb))
                        comb = m;
                }
                return comb;
            }
        }

        private int ProtectionModeDisplayPriority(ProtectionMode mode)
        {
            switch (mode)
            {
                case ProtectionMode.NotRunning: return 70;
                case ProtectionMode.Unsafe: return 40;
                case ProtectionMode.Protected: return 10;
            }
            return 0;
        }

        private bool ProtectionModeIsSafe(ProtectionMode mode)
        {
            if (mode == ProtectionMode.Protected || mode == ProtectionMode.Unsafe) return true;
            return false;
        }

        public bool LogStateChange(BrUserState other)
        {
            if (DeviceState != other.DeviceState) return true;
            if (TrayUIState != other.TrayUIState) return true;
            return LogDerivedStateChange(other);
        }

        protected virtual bool LogDerivedStateChange(BrUserState other) { return false; }

        // Constructors

        protected BrUserState()
        {
            SetType(UserStateType.Unknown, TrayStateType.SystemConfiguring, false);
            BrowsingProtected = ProtectionMode.NotRunning;
            DocsProtected = ProtectionMode.NotRunning;
            AllSafe = false;
            AllProtected = false;
            NeedsReboot = false;
            CurrentUserTemplateState = UserTemplateState.Unknown;
            InitState = InitializationState.Unknown;
        }

        protected BrUserState(UserState state, TrayStateType uiStateType)
        {
            bool enabled = Helpers.BoolIntToBool(state.ProtectedState.vSentryEnabled);
            SetType(state.state, uiStateType, enabled);

            BrowsingProtected = state.ProtectedState.ieBrowsing;
            DocsProtected = state.ProtectedState.documents;
            AllSafe = ProtectionModeIsSafe(BrowsingProtected) && ProtectionModeIsSafe(DocsProtected);
            AllProtected = (BrowsingProtected == ProtectionMode.Protected) && (DocsProtected == ProtectionMode.Protected);
            NeedsReboot = false;
            CurrentUserTemplateState = UserTemplateState.Unknown;
            InitState = InitializationState.Unknown;
        }

        protected void SetType(UserStateType deviceState, TrayStateType uiStateType, bool enabled)
        {
            TrayUIState = uiStateType;
            DeviceState = deviceState;
            IsDisabled = !enabled;
        }

        // Initialization state has to be set from whatever's monitoring initialization as the data format isn't really flexible

        public void SetInitializationState(OverallTemplateCreateData lastUserTemplateStatus,
                                           bool usableSystemTemplate)
        {
            LastUserTemplateStatus = new BrTemplateCreationStatus(lastUserTemplateStatus);
            CurrentUserTemplateState = usableSystemTemplate ? UserTemplateState.UsableTemplate : UserTemplateState.NoUsableTemplate;
            BrUserStateTemplating tm = this as BrUserStateTemplating;
            if (tm != null)
            {
                if (tm.IsPaused) InitState = InitializationState.NotInitializing;
                else if (tm.ForCurrentUser) InitState = InitializationState.InitializingCurrentUser;
                else if (tm.ForOtherUser) InitState = InitializationState.InitializingOtherUser;
            }
            else InitState = InitializationState.NotInitializing;
            OnInitializationStateChanged();            
        }

        protected virtual void OnInitializationStateChanged() { }

        public void SetNotInitializedState()
        {
            LastUserTemplateStatus = null;
            CurrentUserTemplateState = UserTemplateState.NoTemplate;
            InitState = InitializationState.NotInitializing;
        }

        // GetFailedTemplate

        public BrTemplateActionStatus GetFailedTemplate()
        {
            if (InitState == InitializationState.Unknown) return null;
            if (LastUserTemplateStatus != null && LastUserTemplateStatus.Failed) {
                return LastUserTemplateStatus;
            }
            return null;
        }

        public bool LastTemplateCancelled()
        {
            if (InitState == InitializationState.Unknown) return false;
            return (LastUserTemplateStatus != null && LastUserTemplateStatus.Cancelled);
        }

        public bool AllowInitialization()
        {
            if (NeedsReboot) return false;
            switch (DeviceState)
            {
                case UserStateType.Unknown:
                case UserStateType.Stopped:
                case UserStateType.PendingAutoUpdates:
                case UserStateType.CheckingMachineStatus:
                case UserStateType.CheckingRequirement:
                case UserStateType.CheckingTemplate:
                    return false;
            }
            return true;
        }

        public bool AllowEnableDisable()
        {
            switch (DeviceState)
            {
                case UserStateType.Unknown:
                case UserStateType.CheckingMachineStatus:
                case UserStateType.BlockedPermanent:
                case UserStateType.CheckingRequirement:
                case UserStateType.CheckingTemplate:
                case UserStateType.PendingAutoUpdates:
                    return false;
            }
            return true;
        }

        // Workhorse ptr->struct

        protected static bool GetStruct<T>(IntPtr ptr, out T val)
        {
            Type t = typeof(T);
            val = default;
            if (ptr == IntPtr.Zero)
            {
                Log.Warn("zero ptr to struct of type: " + t.Name);
                return false;
            }
            try
            {
                val = (T)Marshal.PtrToStructure(ptr, t);
            }
            catch (Exception e)
            {
                Log.Error("Unexpected exception during marshal of " + t.Name + ": " + e);
                return false;
            }
            return true;
        }

        // User state marshalling

        internal static BrUserState MarshalState(UserState state)
        {
            switch (state.state)
            {
                case UserStateType.BlockedPermanent:
                    return new BrUserStateBlockedPermanent(state);

                case UserStateType.BlockedTransient:
                    return new BrUserStateBlockedTransient(state);

                case UserStateType.CheckingMachineStatus:
                    return new BrUserStateCheckingMachineStatus(state);

                case UserStateType.CheckingRequirement:
                    return new BrUserStateCheckingRequirement(state);

                case UserStateType.CheckingTemplate:
                    return new BrUserStateCheckingTemplate(state);

                case UserStateType.PendingAutoUpdates:
                    return new BrUserStatePendingAutoUpdates(state);

                case UserStateType.CreatingTemplateBackground:
                    return new BrUserStateBackgroundTemplating(state);

                case UserStateType.Disabled:
                    return new BrUserStateDisabled(state);

                case UserStateType.CreatingTemplateForeground:
                    return new BrUserStateForegroundTemplating(state);

                case UserStateType.NoTemplate:
                    return new BrUserStateNoTemplate(state);

                case UserStateType.Running:
                    return new BrUserStateRunning(state);

                case UserStateType.RunningSuspended:
                    return new BrUserStateRunningSuspended(state);

                case UserStateType.Stopped:
                    return new BrUserStateStopped(state);

                case UserStateType.Unknown:
                    return new BrUserStateUnknown(state);
            }
            return null;
        }

        public override string ToString()
        {
            string s = "[";
            s += "UiState: " + TrayUIState;
            s += ", DeviceState: " + DeviceState;
            s += ", BrowsingProtected: " + BrowsingProtected;
            s += ", DocsProtected: " + DocsProtected;
            s += ", AllProtected: " + AllProtected;
            s += ", AllSafe: " + AllSafe;
            s += ", IsDisabled: " + IsDisabled;
            s += ", NeedsReboot: " + NeedsReboot;
            s += ", CurrentUserTemplateState: " + CurrentUserTemplateState;
            s += ", InitState: " + InitState;
            if (mOverrideStatusString != null)
                s += ", TemporaryStatusString: " + mOverrideStatusString;
            return base.ToString() + s + "]";
        }
    }
}
