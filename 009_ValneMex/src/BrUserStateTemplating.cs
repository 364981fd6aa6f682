/*
 * Base class for templating states. SetUserProgress folds the native per-user and overall
 * template-creation data into one TemplateProgressState and a combined progress value. Derived
 * constructors call SetUserProgress and then UpdateDescriptions, which they override to set status
 * and help from the result. The base class re-runs UpdateDescriptions whenever the initialization
 * state changes. Paused states are Temporary, and only a change of ProgressState counts in
 * LogDerivedStateChange.
 */
using System;
using System.Dynamic;
using System.Windows.Forms;
using ManageabilityLib;
using static ValneMex.Utils.BrDbg;

namespace ValneMex
{
	[CLSCompliant(true)]
	public abstract class BrUserStateTemplating : BrUserState
	{
		/// <summary>
		/// NoneInProgress plus four states for the current user's template and four for another
		/// user's; the boolean properties below group them.
		/// </summary>
		public enum TemplateProgressState
		{
			NoneInProgress,

			CurrentUserTemplateInProgress,
			CurrentUserTemplateCancelling,
			CurrentUserTemplatePausedQueued,
			CurrentUserTemplatePausedInProgress,

			OtherUserTemplateInProgress,
			OtherUserTemplateCancelling,
			OtherUserTemplatePausedQueued,
			OtherUserTemplatePausedInProgress
		}

		#region State Strings

		public override string StatusString => mStatusString;
		/// <summary>
		/// Both strings are empty until a derived UpdateDescriptions sets them, so a state whose
		/// qualifier cannot be read shows empty strings.
		/// </summary>
		protected string mStatusString = "";

		public override string HelpString => mHelpString;
		protected string mHelpString = "";

		public string ProgressDescription { get; protected set; }
		public BrStateProgress Progress { get; protected set;  }
		public TemplateProgressState ProgressState { get; protected set; }
		#endregion

		public bool CurrentUserInProgress => ProgressState == TemplateProgressState.CurrentUserTemplateInProgress;
		public bool OtherUserInProgress => ProgressState == TemplateProgressState.OtherUserTemplateInProgress;
		public bool IsInProgress => CurrentUserInProgress || OtherUserInProgress;

		public bool CurrentUserCancelling => ProgressState == TemplateProgressState.CurrentUserTemplateCancelling;
		public bool OtherUserCancelling => ProgressState == TemplateProgressState.OtherUserTemplateCancelling;
		public bool IsCancelling => CurrentUserCancelling || OtherUserCancelling;

		public bool CurrentUserPaused => ProgressState == TemplateProgressState.CurrentUserTemplatePausedQueued ||
			 ProgressState == TemplateProgressState.CurrentUserTemplatePausedInProgress;
		public bool OtherUserPaused => ProgressState == TemplateProgressState.OtherUserTemplatePausedQueued ||
			ProgressState == TemplateProgressState.OtherUserTemplatePausedInProgress;
		public bool IsPaused => CurrentUserPaused || OtherUserPaused;


		public bool ForCurrentUser => CurrentUserInProgress || CurrentUserCancelling || CurrentUserPaused;
		public bool ForOtherUser => OtherUserInProgress || OtherUserCancelling || OtherUserPaused;

		/// <summary>
		/// A templating state is temporary only while paused, whether for the current user or for
		/// another user.
		/// </summary>
		public override bool Temporary => IsPaused;

		/// <summary>
		/// Both constructors start with PleaseWait, zero progress and NoneInProgress.
		/// NoneInProgress remains when SetUserProgress matches no case.
		/// </summary>
		protected BrUserStateTemplating(UserState state, TrayStateType uiStateType)
			: base(state, uiStateType)
		{
			ProgressDescription = Properties.Resources.PleaseWait;
			Progress = new BrStateProgress(0, 0);
			ProgressState = TemplateProgressState.NoneInProgress;
		}

		protected BrUserStateTemplating()
		{
			ProgressDescription = Properties.Resources.PleaseWait;
			Progress = new BrStateProgress(0, 0);
			ProgressState = TemplateProgressState.NoneInProgress;
		}

		/// <summary>
		/// Reads the per-user TemplateCreateState only when templatePtr is non-zero and GetStruct
		/// succeeds. Checks run in a fixed order and the first match wins. A null userSid or a
		/// starting or in-progress request comes first, then the user's cancelling and paused
		/// requests, then the overall InProgress, Canceling, PausedPending and PausedInProgress
		/// flags. If nothing matches, ProgressState keeps its previous value.
		/// </summary>
		protected void SetUserProgress(OverallTemplateCreateData overall, string userSid, IntPtr templatePtr)
		{
			TemplateCreateRequestState? userRequestState = null;
			TemplateCreateProgress? userProgress = null;

			TemplateCreateState userState;
			if (templatePtr != IntPtr.Zero && GetStruct(templatePtr, out userState))
			{
				userRequestState = userState.state;
				userProgress = userState.progress;
			}

			// A null userSid wins even over a per-user state that is cancelling or paused.
			if (userSid == null ||
				(userRequestState.HasValue && (userRequestState.Value == TemplateCreateRequestState.StartingType ||
				userRequestState.Value == TemplateCreateRequestState.InProgressType)))
			{
				ProgressState = TemplateProgressState.CurrentUserTemplateInProgress;
			}
			else if (userRequestState.HasValue && userRequestState.Value == TemplateCreateRequestState.CancelingType)
			{
				ProgressState = TemplateProgressState.CurrentUserTemplateCancelling;
			}
			else if (userRequestState.HasValue && userRequestState.Value == TemplateCreateRequestState.PausedQueuedType)
			{
				ProgressState = TemplateProgressState.CurrentUserTemplatePausedQueued;
			}
			else if (userRequestState.HasValue && userRequestState.Value == TemplateCreateRequestState.PausedInProgressType)
			{
				ProgressState = TemplateProgressState.CurrentUserTemplatePausedInProgress;
			}
			else if ((overall.state & OverallTemplateCreateStateFlags.OverallTemplateCreateStateInProgress) != 0)
			{
				ProgressState = TemplateProgressState.OtherUserTemplateInProgress;
			}
			else if ((overall.state & OverallTemplateCreateStateFlags.OverallTemplateCreateStateCanceling) != 0)
			{
				ProgressState = TemplateProgressState.OtherUserTemplateCancelling;
			}
			else if ((overall.state & OverallTemplateCreateStateFlags.OverallTemplateCreateStatePausedPending) != 0)
			{
				ProgressState = TemplateProgressState.OtherUserTemplatePausedQueued;
			}
			else if ((overall.state & OverallTemplateCreateStateFlags.OverallTemplateCreateStatePausedInProgress) != 0)
			{
				ProgressState = TemplateProgressState.OtherUserTemplatePausedInProgress;
			}

			// Progress combines overall and per-user progress when the per-user data was read, and
			// uses the overall progress alone otherwise.
			Progress = userProgress.HasValue ? new BrStateProgress(overall.progress, userProgress.Value) : new BrStateProgress(overall.progress);
		}

		/// <summary>
		/// Maps ProgressState to a resource string, with NoneInProgress giving an empty string. For
		/// paused states, the _Wait variants are used when CppLibs.IsEnterpriseProduct returns
		/// false. When another user is paused and the current user is initialized, the result is
		/// plain InitLabel_Initialized.
		/// </summary>
		protected void UpdateProgressDescription()
		{
			bool bSureMDR = !CppLibs.IsEnterpriseProduct();
			switch (ProgressState)
			{
				case TemplateProgressState.NoneInProgress:
					ProgressDescription = string.Empty;
					break;

				case TemplateProgressState.CurrentUserTemplateInProgress:
					ProgressDescription = Properties.Resources.InitLabel_Initializing;
					break;

				case TemplateProgressState.CurrentUserTemplateCancelling:
					ProgressDescription = Properties.Resources.InitLabel_CancelWait;
					break;

				case TemplateProgressState.CurrentUserTemplatePausedQueued:
					if (CurrentUserInitialized)
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_ReInitPausedQueued_Wait : Properties.Resources.InitLabel_ReInitPausedQueued;
					}
					else
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_InitPausedQueued_Wait : Properties.Resources.InitLabel_InitPausedQueued;
					}
					break;

				case TemplateProgressState.CurrentUserTemplatePausedInProgress:
					if (CurrentUserInitialized)
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_ReInitPausedInProgress_Wait : Properties.Resources.InitLabel_ReInitPausedInProgress;
					}
					else
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_InitPausedInProgress_Wait : Properties.Resources.InitLabel_InitPausedInProgress;
					}
					break;

				case TemplateProgressState.OtherUserTemplateInProgress:
					if (CurrentUserInitialized)
					{
						ProgressDescription = Properties.Resources.InitLabel_Initialized_OtherUserInitializing;
					}
					else
					{
						ProgressDescription = Properties.Resources.InitLabel_NotInitialized_OtherUserInitializing;
					}
					break;

				case TemplateProgressState.OtherUserTemplateCancelling:
					if (CurrentUserInitialized)
					{
						ProgressDescription = Properties.Resources.InitLabel_Initialized_OtherUserCancelWait;
					}
					else
					{
						ProgressDescription = Properties.Resources.InitLabel_NotInitialized_OtherUserCancelWait;
					}
					break;

				case TemplateProgressState.OtherUserTemplatePausedQueued:
					if (CurrentUserInitialized)
					{
						ProgressDescription = Properties.Resources.InitLabel_Initialized;
					}
					else
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_NotInitialized_OtherUserInitPausedQueued_Wait : Properties.Resources.InitLabel_NotInitialized_OtherUserInitPausedQueued;
					}
					break;

				case TemplateProgressState.OtherUserTemplatePausedInProgress:
					if (CurrentUserInitialized)
					{
						ProgressDescription = Properties.Resources.InitLabel_Initialized;
					}
					else
					{
						ProgressDescription = bSureMDR ? Properties.Resources.InitLabel_NotInitialized_OtherUserInitPausedInProgress_Wait : Properties.Resources.InitLabel_NotInitialized_OtherUserInitPausedInProgress;
					}
					break;
			}
		}

		/// <summary>
		/// Derived overrides call this first, so ProgressDescription is fresh before they copy it
		/// into the status text.
		/// </summary>
		protected virtual void UpdateDescriptions()
		{
			UpdateProgressDescription();
		}

		/// <summary>
		/// Several branches depend on CurrentUserInitialized, so a change in initialization state
		/// re-derives every string.
		/// </summary>
		protected override void OnInitializationStateChanged()
		{
			UpdateDescriptions();
		}

		/// <summary>
		/// Returns true when the other state is not a templating state or has a different
		/// ProgressState; a change in Progress alone is not reported.
		/// </summary>
		protected override bool LogDerivedStateChange(BrUserState other)
		{
			return !(other is BrUserStateTemplating that) || ProgressState != that.ProgressState;
		}

		public override string ToString()
		{
			return $"{base.ToString()}[ProgressState: {ProgressState}, Progress: {Progress}]";
		}

	}
}
