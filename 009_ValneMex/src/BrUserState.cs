/*
 * Wraps the native UserState record in one managed class per state type, each fixing the tray
 * category, the status and help resource strings and whether the state is Temporary. Each class is
 * built in one of two ways. A constructor that takes a UserState passes it to the base class and
 * then reads that type's qualifier through GetStruct. The other constructors build the state
 * directly through SetType, without a native record. Blocked states turn a flag word into an
 * ordered reason list whose first entry picks the shown strings, and they count only a change of
 * reasons as a state change. Templating states take their strings from the progress state worked
 * out in BrUserStateTemplating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ManageabilityLib;
using static ValneMex.Utils.BrDbg;

[assembly: CLSCompliant(true)]

namespace ValneMex
{
	/// <summary>
	/// Placeholder state shown as system configuring. Its Temporary is true, while Running,
	/// RunningSuspended, Disabled, Stopped and NoTemplate all return false.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateUnknown : BrUserState
	{
		public override bool Temporary => true;

		public override string StatusString => Properties.Resources.SureClickStatus_Unknown_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_Unknown_Help;

		public BrUserStateUnknown(UserState state)
			: base(state, TrayStateType.SystemConfiguring)
		{
		}

		public BrUserStateUnknown()
		{
			SetType(UserStateType.Unknown, TrayStateType.SystemConfiguring, false);
		}
	}

	[CLSCompliant(true)]
	public class BrUserStateRunning : BrUserState
	{
		/// <summary>
		/// Null unless the running qualifier could be read; ToString then prints an empty value for
		/// it.
		/// </summary>
		public BrSystemImage CurrentlyRunningSysImg { get; private set; }

		public override bool Temporary => false;

		public override string StatusString => Properties.Resources.SureClickStatus_Running_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_Running_Help;

		public BrUserStateRunning(UserState state)
			: base(state, TrayStateType.Running)
		{
			// If the qualifier cannot be read, the state keeps the values set by the base
			// constructor and CurrentlyRunningSysImg stays null.
			if (GetStruct(state.qualifier.running, out UserStateRunningQualifier qualifier))
			{
				CurrentlyRunningSysImg = new BrSystemImage(qualifier.currentlyRunningTemplateInfo);
			}
		}

		/// <summary>
		/// Builds a running state without a native record, with both document and browsing
		/// protection enabled.
		/// </summary>
		public BrUserStateRunning()
		{
			SetType(UserStateType.Running, TrayStateType.Running, true);
			DocsProtected = ProtectionMode.Enabled;
			BrowsingProtected = ProtectionMode.Enabled;
		}

		/// <summary>
		/// The two previous-template flags become LastUserTemplateStatus, and usableTemplate picks
		/// the template state; for example, false gives ImperfectTemplate. Initialization is marked
		/// as not in progress.
		/// </summary>
		public BrUserStateRunning(bool prevTemplateFailed, bool prevTemplateCancelled, bool usableTemplate)
		{
			SetType(UserStateType.Running, TrayStateType.Running, true);
			DocsProtected = ProtectionMode.Enabled;
			BrowsingProtected = ProtectionMode.Enabled;
			LastUserTemplateStatus = new BrTemplateCreationStatus(prevTemplateFailed, prevTemplateCancelled);
			InitState = InitializationState.NotInitializing;
			CurrentUserTemplateState = usableTemplate ? UserTemplateState.UsableTemplate : UserTemplateState.ImperfectTemplate;
		}

		public override string ToString()
		{
			return $"{base.ToString()}[CurrentlyRunningSysImg: {CurrentlyRunningSysImg}]";
		}
	}

	/// <summary>
	/// Shares the Running tray category with BrUserStateRunning but has its own strings. Its
	/// parameterless form passes false as SetType's last argument, where BrUserStateRunning passes
	/// true.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateRunningSuspended : BrUserState
	{
		public override bool Temporary => false;

		public override string StatusString => Properties.Resources.SureClickStatus_RunningSuspended_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_RunningSuspended_Help;

		public BrUserStateRunningSuspended(UserState state)
			: base(state, TrayStateType.Running)
		{
		}

		public BrUserStateRunningSuspended()
		{
			SetType(UserStateType.RunningSuspended, TrayStateType.Running, false);
		}
	}

	/// <summary>
	/// Disabled still maps to the Running tray category; only its status and help strings set it
	/// apart from running.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateDisabled : BrUserState
	{
		public override bool Temporary => false;

		public override string StatusString => Properties.Resources.SureClickStatus_Disabled_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_Disabled_Help;

		public BrUserStateDisabled(UserState state)
			: base(state, TrayStateType.Running)
		{
		}

		public BrUserStateDisabled()
		{
			SetType(UserStateType.Disabled, TrayStateType.Running, false);
		}
	}

	/// <summary>
	/// The only state here other than NoTemplate and the blocked states that maps to
	/// ActionRequired.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateStopped : BrUserState
	{
		public override bool Temporary => false;

		public override string StatusString => Properties.Resources.SureClickStatus_Stopped_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_Stopped_Help;

		public BrUserStateStopped(UserState state)
			: base(state, TrayStateType.ActionRequired)
		{
		}

		public BrUserStateStopped()
		{
			SetType(UserStateType.Stopped, TrayStateType.ActionRequired, false);
		}
	}

	/// <summary>
	/// Status and NeedsReboot come from the last template creation attempt recorded in the
	/// qualifier; both keep their base values when the qualifier cannot be read.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateNoTemplate : BrUserState
	{
		public BrTemplateCreationStatus Status { get; private set; }

		public override bool Temporary => false;

		public override string StatusString => Properties.Resources.SureClickStatus_NoTemplate_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_NoTemplate_Help;

		public BrUserStateNoTemplate(UserState state)
			: base(state, TrayStateType.ActionRequired)
		{
			if (GetStruct(state.qualifier.noTemplate, out UserStateNoTemplateQualifier qualifier))
			{
				Status = new BrTemplateCreationStatus(qualifier.lastTemplateCreateState);
				// Both the permanent and the transient blocked flags from that attempt's error
				// feed the reboot decision.
				NeedsReboot = BlockedFlags.NeedsRebootFor(qualifier.lastTemplateCreateState.error.BlockedPermanentFlags,
					qualifier.lastTemplateCreateState.error.BlockedTransientFlags);
			}
		}

		public BrUserStateNoTemplate()
		{
			SetType(UserStateType.NoTemplate, TrayStateType.ActionRequired, false);
		}

		public override string ToString()
		{
			return $"{base.ToString()}[Status: {Status}]";
		}
	}

	/// <summary>
	/// Permanent block whose reasons come from a BlockedPermanentFlags word, always shown in
	/// ActionRequired.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateBlockedPermanent : BrUserStateBlocked
	{
		public List<BlockedPermanentFlags> Reasons { get; private set; }

		/// <summary>
		/// Sets IsIrrelevant, Reasons and the shown strings from a flag word. When the
		/// quarantine-only property equals its enabled value, every reason is dropped, so the state
		/// becomes irrelevant and shows the generic blocked strings. Otherwise the first entry of
		/// the ordered list picks the strings, so the ordering from BlockedFlags decides which
		/// single reason the user sees.
		/// </summary>
		protected void UpdateReasons(Int32 reasons)
		{
			if (CppLibs.GetPropertyInteger("vSentry.QuarantineOnly") == BrConfigNames.vSentryQuarantineOnly_Enabled)
			{
				reasons = 0;
			}
			IsIrrelevant = (reasons == 0);
			Reasons = BlockedFlags.GetOrderedBlockedPermanentReasons(reasons);
			// A null list makes Reasons?.Count null, and null > 0 is false, so a null list and an
			// empty list both fall through to the generic strings.
			if (Reasons?.Count > 0)
			{
				mStatusString = BlockedFlags.GetBlockedPermanentString(Reasons[0]);
				mHelpString = BlockedFlags.GetBlockedPermanentHelpString(Reasons[0]);
			}
			else
			{
				mStatusString = Properties.Resources.SureClickStatus_BlockedGeneric_Text;
				mHelpString = Properties.Resources.SureClickStatus_BlockedGeneric_Help;
			}
		}

		/// <summary>
		/// Reports a change only when the reasons differ, using order-sensitive SequenceEqual. It
		/// returns false when both lists are null, and true when only one is null or the other
		/// state is a different type. For example, [A, B] against [A, B] gives false, and [A]
		/// against null gives true.
		/// </summary>
		protected override bool LogDerivedStateChange(BrUserState other)
		{
			if (other is BrUserStateBlockedPermanent that)
			{
				if (Reasons != null && that.Reasons != null)
				{
					return !Reasons.SequenceEqual(that.Reasons);
				}
				else if (Reasons == null && that.Reasons == null)
				{
					return false;
				}
				return true;
			}
			return true;
		}

		public BrUserStateBlockedPermanent(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.blockedPermanent, out UserStateBlockedPermanentQualifier qualifier))
			{
				UpdateReasons((Int32)qualifier.reason);
				// NeedsReboot is computed from the raw qualifier reason, not from the value
				// UpdateReasons may have cleared under quarantine-only; 0 is passed for the
				// transient flags.
				NeedsReboot = BlockedFlags.NeedsRebootFor((Int32)qualifier.reason, 0);
			}
		}

		/// <summary>
		/// Builds the state from a given reason without a native record; NeedsReboot keeps its base
		/// value.
		/// </summary>
		public BrUserStateBlockedPermanent(BlockedPermanentFlags reason)
		{
			SetType(UserStateType.BlockedPermanent, TrayStateType.ActionRequired, false);
			UpdateReasons((Int32) reason);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Each reason is followed by ", ", so two reasons print as "A, B, " and a null list
			// prints nothing inside the brackets.
			foreach (BlockedPermanentFlags reason in Reasons ?? Enumerable.Empty<BlockedPermanentFlags>())
			{
				sb.AppendFormat("{0}, ", reason);
			}
			return $"{base.ToString()}[Reasons: {sb.ToString()}]";
		}
	}

	[CLSCompliant(true)]
	public class BrUserStateBlockedTransient : BrUserStateBlocked
	{
		public List<BlockedTransientFlags> Reasons { get; private set; }
		/// <summary>
		/// Set when the top reason is WindowsOsIncompatible, so that RefreshStrings knows to
		/// recompute those strings; nothing clears it afterwards.
		/// </summary>
		private bool mRefreshWindowsOsIncompatibleStrings = false;

		/// <summary>
		/// Works like the permanent version with one difference under quarantine-only. There the
		/// word is ANDed with 519, so only the bits in that mask remain instead of all being
		/// cleared. IsIrrelevant becomes true only when no bit remains.
		/// </summary>
		protected void UpdateReasons(Int32 reasons)
		{
			if (CppLibs.GetPropertyInteger("vSentry.QuarantineOnly") == BrConfigNames.vSentryQuarantineOnly_Enabled)
			{
				reasons &= 519;
			}
			IsIrrelevant = (reasons == 0);
			Reasons = BlockedFlags.GetOrderedBlockedTransientReasons(reasons);
			if (Reasons?.Count > 0)
			{
				mStatusString = BlockedFlags.GetBlockedTransientString(Reasons[0]);
				mHelpString = BlockedFlags.GetBlockedTransientHelpString(Reasons[0]);
				if (Reasons[0] == BlockedTransientFlags.WindowsOsIncompatible)
				{
					mRefreshWindowsOsIncompatibleStrings = true;
					// Replaces the reason strings set just above with the more specific
					// OS-incompatibility wording.
					UpdateWindowsOsIncompatibleStrings();
				}
			}
			else
			{
				mStatusString = Properties.Resources.SureClickStatus_BlockedGeneric_Text;
				mHelpString = Properties.Resources.SureClickStatus_BlockedGeneric_Help;
			}
		}

		/// <summary>
		/// Chooses one of four string pairs. When IsThisVersionCurrent is false, it uses the
		/// needs-reboot pair. Otherwise ChannelUpdateStatus decides: ChannelPending gives the
		/// network-problem pair, ChannelFailed gives the wait-for-update pair, and anything else
		/// gives the default pair.
		/// </summary>
		protected void UpdateWindowsOsIncompatibleStrings()
		{
			if (!Utils.IsThisVersionCurrent())
			{
				mStatusString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_NeedsReboot_Text;
				mHelpString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_NeedsReboot_Help;
			}
			else
			{
				Utils.OsIncompatibleExcuse excuse = Utils.ChannelUpdateStatus();
				if (excuse == Utils.OsIncompatibleExcuse.ChannelPending)
				{
					mStatusString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_NetworkProblem_Text;
					mHelpString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_NetworkProblem_Help;
				}
				else if (excuse == Utils.OsIncompatibleExcuse.ChannelFailed)
				{
					mStatusString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_WaitForUpdate_Text;
					mHelpString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_WaitForUpdate_Help;
				}
				else
				{
					mStatusString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_Default_Text;
					mHelpString = Properties.Resources.SureClickStatus_WindowsOsIncompatible_Default_Help;
				}
			}
		}

		/// <summary>
		/// Recomputes only the OS-incompatibility strings, because the version and channel status
		/// they read can change while this object lives. For any other top reason, the strings stay
		/// as they were built.
		/// </summary>
		public override void RefreshStrings()
		{
			if (mRefreshWindowsOsIncompatibleStrings)
			{
				UpdateWindowsOsIncompatibleStrings();
			}
		}

		/// <summary>
		/// Same rule as the permanent version: order-sensitive comparison, both null gives false,
		/// and only one null or a different type gives true.
		/// </summary>
		protected override bool LogDerivedStateChange(BrUserState other)
		{
			if (other is BrUserStateBlockedTransient that)
			{
				if (Reasons != null && that.Reasons != null)
				{
					return !Reasons.SequenceEqual(that.Reasons);
				}
				else if (Reasons == null && that.Reasons == null)
				{
					return false;
				}
				return true;
			}
			return true;
		}

		public BrUserStateBlockedTransient(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.blockedTransient, out UserStateBlockedTransientQualifier qualifier))
			{
				UpdateReasons((Int32)qualifier.reason);
				// Here the permanent flags are 0 and the transient reason is passed unmasked.
				NeedsReboot = BlockedFlags.NeedsRebootFor(0, (Int32)qualifier.reason);
				// The reason must equal exactly one of these two flags, so a value that combines
				// either of them with another flag makes IsExpected false.
				IsExpected = qualifier.reason == BlockedTransientFlags.FirewallOff ||
					qualifier.reason == BlockedTransientFlags.WindowsOsIncompatible;
			}
		}

		/// <summary>
		/// Builds the state from a given reason without a native record; NeedsReboot and IsExpected
		/// keep their base values.
		/// </summary>
		public BrUserStateBlockedTransient(BlockedTransientFlags reason)
		{
			SetType(UserStateType.BlockedTransient, TrayStateType.ActionRequired, false);
			UpdateReasons((Int32)reason);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (BlockedTransientFlags reason in Reasons ?? Enumerable.Empty<BlockedTransientFlags>())
			{
				sb.AppendFormat("{0}, ", reason);
			}
			return $"{base.ToString()}[Reasons: {sb.ToString()}]";
		}
	}

	/// <summary>
	/// Each checking state copies only the progress from its own qualifier field; if that read
	/// fails, Progress keeps whatever the base class set.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateCheckingRequirement : BrUserStateChecking
	{
		public override string StatusString => Properties.Resources.SureClickStatus_CheckingRequirement_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_CheckingRequirement_Help;

		public BrUserStateCheckingRequirement(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.checkingRequirement, out UserStateCheckingRequirementQualifier qualifier))
			{
				Progress = new BrStateProgress(qualifier.progress);
			}
		}

		public BrUserStateCheckingRequirement()
		{
			SetType(UserStateType.CheckingRequirement, TrayStateType.SystemConfiguring, false);
		}
	}

	/// <summary>
	/// Shares the CheckingStatus strings with BrUserStateCheckingMachineStatus, so the two states
	/// look the same to the user.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateCheckingTemplate : BrUserStateChecking
	{
		public override string StatusString => Properties.Resources.SureClickStatus_CheckingStatus_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_CheckingStatus_Help;

		public BrUserStateCheckingTemplate(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.checkingTemplate, out UserStateCheckingTemplateQualifier qualifier))
			{
				Progress = new BrStateProgress(qualifier.progress);
			}
		}

		public BrUserStateCheckingTemplate()
		{
			SetType(UserStateType.CheckingTemplate, TrayStateType.SystemConfiguring, false);
		}
	}

	[CLSCompliant(true)]
	public class BrUserStateCheckingMachineStatus : BrUserStateChecking
	{
		public override string StatusString => Properties.Resources.SureClickStatus_CheckingStatus_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_CheckingStatus_Help;

		public BrUserStateCheckingMachineStatus(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.checkingMachineStatus, out UserStateCheckingMachineStatusQualifier qualifier))
			{
				Progress = new BrStateProgress(qualifier.progress);
			}
		}

		public BrUserStateCheckingMachineStatus()
		{
			SetType(UserStateType.CheckingMachineStatus, TrayStateType.SystemConfiguring, false);
		}
	}

	/// <summary>
	/// Handled as a checking state, with progress read from the pendingAutoUpdates qualifier.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStatePendingAutoUpdates : BrUserStateChecking
	{
		public override string StatusString => Properties.Resources.SureClickStatus_PendingAutoUpdates_Text;
		public override string HelpString => Properties.Resources.SureClickStatus_PendingAutoUpdates_Help;

		public BrUserStatePendingAutoUpdates(UserState state)
			: base(state)
		{
			if (GetStruct(state.qualifier.pendingAutoUpdates, out UserStatePendingAutoUpdatesQualifier qualifier))
			{
				Progress = new BrStateProgress(qualifier.progress);
			}
		}

		public BrUserStatePendingAutoUpdates()
		{
			SetType(UserStateType.PendingAutoUpdates, TrayStateType.SystemConfiguring, false);
		}
	}

	/// <summary>
	/// Templating state whose Status comes from the foreground qualifier's creation state.
	/// </summary>
	[CLSCompliant(true)]
	public class BrUserStateForegroundTemplating : BrUserStateTemplating
	{
		public BrTemplateCreationStatus Status { get; private set; }

		/// <summary>
		/// Calls the base first so that ProgressDescription is current. While paused, that
		/// description becomes the status text itself; otherwise fixed foreground strings are used.
		/// </summary>
		protected override void UpdateDescriptions()
		{
			base.UpdateDescriptions();

			if (IsPaused)
			{
				mStatusString = ProgressDescription;
				mHelpString = Properties.Resources.SureClickStatus_TemplatingForegroundPaused_Help;
			}
			else
			{
				mStatusString = Properties.Resources.SureClickStatus_TemplatingForeground_Text;
				mHelpString = Properties.Resources.SureClickStatus_TemplatingForeground_Help;
			}
		}

		public BrUserStateForegroundTemplating(UserState state)
			: base(state, TrayStateType.SystemConfiguring)
		{
			if (GetStruct(state.qualifier.foregroundTemplating, out UserStateForegroundTemplatingQualifier qualifier))
			{
				Status = new BrTemplateCreationStatus(qualifier.state);
				// Must run before UpdateDescriptions, which reads the ProgressState it sets. If
				// the qualifier cannot be read, the status and help strings stay empty.
				SetUserProgress(qualifier.state, qualifier.currentUserData.userSid, qualifier.currentUserData.coveringTemplateState);
				UpdateDescriptions();
			}
		}

		/// <summary>
		/// Builds the state from given values. For example, (CurrentUserTemplatePausedQueued, 40,
		/// 120) passes percent 40 and 120 seconds left to BrStateProgress and yields the paused
		/// strings.
		/// </summary>
		public BrUserStateForegroundTemplating(TemplateProgressState progressState, int percent, int secsLeft)
		{
			SetType(UserStateType.ForegroundTemplating, TrayStateType.SystemConfiguring, false);
			ProgressState = progressState;
			Progress = new BrStateProgress(percent, secsLeft);
			UpdateDescriptions();
		}

		public override string ToString()
		{
			return $"{base.ToString()}[Status: {Status}]";
		}
	}

	[CLSCompliant(true)]
	public class BrUserStateBackgroundTemplating : BrUserStateTemplating
	{
		public BrTemplateCreationStatus Status { get; private set; }
		public BrSystemImage CurrentlyRunningSysImg { get; private set; }

		/// <summary>
		/// Checks three cases in order. If the current user is paused, or another user is paused
		/// before the current user is initialized, it shows paused text. If the current user is in
		/// progress or cancelling, it shows background text. Anything else, including
		/// NoneInProgress or OtherUserTemplateInProgress, shows the running strings.
		/// </summary>
		protected override void UpdateDescriptions()
		{
			base.UpdateDescriptions();
			if (CurrentUserPaused || (OtherUserPaused && !CurrentUserInitialized))
			{
				mStatusString = ProgressDescription;
				mHelpString = Properties.Resources.SureClickStatus_TemplatingBackgroundPaused_Help;
				return;
			}
			if (CurrentUserInProgress || CurrentUserCancelling)
			{
				mStatusString = Properties.Resources.SureClickStatus_TemplatingBackground_Text;
				mHelpString = Properties.Resources.SureClickStatus_TemplatingBackground_Help;
				return;
			}
			mStatusString = Properties.Resources.SureClickStatus_Running_Text;
			mHelpString = Properties.Resources.SureClickStatus_Running_Help;
		}

		public BrUserStateBackgroundTemplating(UserState state)
			: base(state, TrayStateType.SystemConfiguring)
		{
			if (GetStruct(state.qualifier.backgroundTemplating, out UserStateBackgroundTemplatingQualifier qualifier))
			{
				Status = new BrTemplateCreationStatus(qualifier.backupTemplateCreate);
				CurrentlyRunningSysImg = new BrSystemImage(qualifier.currentlyRunningTemplateInfo);
				SetUserProgress(qualifier.backupTemplateCreate, qualifier.currentUserData.userSid, qualifier.currentUserData.coveringTemplateState);
				UpdateDescriptions();
				// With AllProtected set and the current user neither in progress nor cancelling,
				// the tray shows Running instead of SystemConfiguring. This holds even while the
				// current user is paused or another user is templating.
				if (AllProtected && !CurrentUserInProgress && !CurrentUserCancelling)
				{
					TrayUIState = TrayStateType.Running;
				}
			}
		}

		/// <summary>
		/// Passes true to SetType, as BrUserStateRunning does, and sets a usable template with both
		/// protections enabled before the strings are derived.
		/// </summary>
		public BrUserStateBackgroundTemplating(TemplateProgressState progressState, int percent, int secsLeft)
		{
			SetType(UserStateType.BackgroundTemplating, TrayStateType.SystemConfiguring, true);
			ProgressState = progressState;
			Progress = new BrStateProgress(percent, secsLeft);
			CurrentUserTemplateState = UserTemplateState.UsableTemplate;
			DocsProtected = ProtectionMode.Enabled;
			BrowsingProtected = ProtectionMode.Enabled;
			UpdateDescriptions();
		}

		public override string ToString()
		{
			return $"{base.ToString()}[Status: {Status}, CurrentlyRunningSysImg: {CurrentlyRunningSysImg}]";
		}
	}
}
