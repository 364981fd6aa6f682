/*
 * Wraps a per-user device service: DeviceServiceFetcher hands over the connection, and the class
 * then keeps a cached view of current actions, user state and derived health and raises events to
 * listeners. An optional background thread waits on stop, ready, update, state-changed and
 * interval-changed signals, or on a poll-interval timeout, and then queries the service and
 * publishes the results. Device callbacks only set those signals when events are enabled;
 * otherwise the thread queries on every wake. Fetch or BeginFetch must be called first, because
 * they decide the event mode and start the thread; StopAll ends it, and the cached fields are
 * guarded by mLastSeenLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ValneMex;
using ManageabilityLib;

namespace ValneMex
{
	public partial class DeviceServiceSM : IDisposable, IUserPresenceHandler
	{
		/// <summary>
		/// Raised after every successful GetCurrentActions, not only when the list differs, with
		/// the same list object that is stored in mLastActions.
		/// </summary>
		public event EventHandler<ActionsChangedArgs> OnActionsChanged;
		/// <summary>
		/// Raised after each GetStatus that yields a known state; while a state is being delayed it
		/// carries the last accepted state with fresh status and help strings.
		/// </summary>
		public event EventHandler<StateChangedArgs> OnStateChanged;
		/// <summary>
		/// Raised once per ready signal, by the poll thread, after the first update has been
		/// published; the args are null.
		/// </summary>
		public event EventHandler OnServiceReady;
		/// <summary>
		/// Raised at the end of each poll iteration that gets past the fetched-service check, even
		/// when no query was made; interval-change wakes and exceptions skip it.
		/// </summary>
		public event EventHandler OnPoll;
		public class ActionsChangedArgs : EventArgs
		{
			public List<BrManagementAgentAction> CurrentActions { get; set; }
		}
		public class StateChangedArgs : EventArgs
		{
			public BrUserState State { get; set; }
			public BrHealthStatus Health { get; set; }
		}
		public class HealthChangedArgs : EventArgs
		{
			public BrHealthStatus Status { get; set; }
		}

		private DeviceServiceFetcher mServiceFetcher;
		private BrDeviceServicePerUser mUserDeviceService;
		private UserPresenceObserver mUserPresenceObserver;
		/// <summary>
		/// Guards the lazy lookup of the session user SID, which is cached for the object's
		/// lifetime once obtained.
		/// </summary>
		private object mCurrentSessionUserSidLock = new object();
		private string mCurrentSessionUserSid;
		private bool mConsoleOpen = false;
		/// <summary>
		/// Starts true so the active interval applies until a presence event reports otherwise.
		/// </summary>
		bool mUserPresent = true;
		/// <summary>
		/// Milliseconds between polls while the user is present or the console is open; otherwise
		/// UpdatePollInterval multiplies it by the idle factor.
		/// </summary>
		private const int kActivePollInterval = 2500;
		private int mPollInterval = kActivePollInterval;

		/// <summary>
		/// Only three behaviours exist: no thread; a thread with the event mode taken from config;
		/// and a thread with events forced off so every wake queries the service. The remaining
		/// names are aliases that map caller contexts onto those three.
		/// </summary>
		public enum PollThread
		{
			Disabled,
			Enabled,
			EnabledWithStatusUpdates,
			Main = Disabled,
			InProcess = Disabled,
			PollSMinProcess = Disabled,
			BrowserMonitor = Disabled,
			Non_UI = Enabled,
			DashboardManaged = EnabledWithStatusUpdates,
			OwnThread = EnabledWithStatusUpdates,
		};
		private PollThread mPolling;
		/// <summary>
		/// Guarded by lock(this); once true, StopAll becomes a no-op and ServiceReady ignores any
		/// service that arrives later.
		/// </summary>
		private bool mStopped = false;
		/// <summary>
		/// Manual-reset, so it stays signalled; it sits at index 0 in WaitAny, which returns the
		/// lowest signalled index, so stop wins over any other pending signal.
		/// </summary>
		private ManualResetEvent mStopEvent = new ManualResetEvent(false);
		/// <summary>
		/// Auto-reset, so only the poll thread's single wait consumes it; with polling disabled
		/// nothing ever waits on it.
		/// </summary>
		private AutoResetEvent mReadyEvent = new AutoResetEvent(false);
		// Set an event when events have actions to signal the service state polling thread.
		private AutoResetEvent mUpdateEvent = new AutoResetEvent(false);
		// Set an event when events have state changes to signal the service state polling thread.
		private AutoResetEvent mStateChangedEvent = new AutoResetEvent(false);
		/// <summary>
		/// Wakes the poll thread so a new interval takes effect at once instead of after the old
		/// timeout.
		/// </summary>
		private AutoResetEvent mPollIntervalChanged = new AutoResetEvent(false);

		/// <summary>
		/// When false, the device callbacks never signal and the poll thread queries the service on
		/// every wake, timeouts included.
		/// </summary>
		private bool mUseEvents = false;
		// Thread to handle managing state of BrDeviceService.
		private Thread mPollThread;
		// Set whenever something that should result in the poll thread signalling
		// an update fails, so that the poll thread can retry.
		private volatile bool mRetryNextPoll = false;
		// Set when this service loses its connection to UC, so the poll thread can
		// update the UI even if mUseEvents is false.
		private volatile bool mDisconnected = false;
		// State lock protects the following state.
		private object mLastSeenLock = new object();
		/// <summary>
		/// Non-null while a new state is being held back; mDelayStartTime records when the delayed
		/// device state first appeared.
		/// </summary>
		private BrUserState mDelayedState = null;
		private DateTime mDelayStartTime = DateTime.MinValue;
		private List<BrManagementAgentAction> mLastActions;
		private BrUserState mLastSeenState;
		private BrHealthStatus mLastHealth;

		private enum DelayStatus
		{
			NoDelay,
			StartDelay,
			ContinueDelay
		}

		/// <summary>
		/// Log-once flags: true means the next occurrence is logged; they are reset to true after a
		/// successful call.
		/// </summary>
		private volatile bool mLoggingNoTemplate = true;
		private volatile bool mLoggingNoService = true;

		/// <summary>
		/// Nothing runs yet; the fetcher calls ServiceReady once it has the service, and polling is
		/// only set up by Fetch or BeginFetch.
		/// </summary>
		public DeviceServiceSM(PollThread polling = PollThread.Disabled)
		{
			mPolling = polling;
			mServiceFetcher = new DeviceServiceFetcher(ServiceReady);
		}
		public void Dispose()
		{
			// StopAll runs first so the thread is signalled and the notifications are unregistered
			// before the observer is disposed.
			StopAll();
			if (mUserPresenceObserver != null)
			{
				mUserPresenceObserver.Dispose();
			}
		}
		public bool Fetch()
		{
			// Runs on every call; a repeated fetch only logs a warning when the thread already
			// exists, but it rereads the events config.
			CheckPolling();
			return mServiceFetcher.FetchUserDeviceService();
		}

		public void BeginFetch()
		{
			CheckPolling();
			mServiceFetcher.BeginFetchUserDeviceService();
		}

		public void StopAll()
		{
			// Idempotent; device actions are unregistered only if a service was ever received.
			lock (this)
			{
				if (mStopped)
				{
					return;
				}
				mStopped = true;
				mStopEvent.Set();
				if (mUserDeviceService != null)
				{
					RegisterDeviceActions(false);
				}
				if (mUserPresenceObserver != null)
				{
					mUserPresenceObserver.UnregisterForNotifications();
				}
				Log.Info(ToString() + " stopped");
			}
		}

		// This will be called by ServiceFetcher when it has got the service.
		private void ServiceReady(BrDeviceServicePerUser service)
		{
			// Taking lock(this) serialises this with StopAll, so a service that arrives after
			// stopping is never stored or registered.
			lock (this)
			{
				if (mStopped)
				{
					return;
				}
				mUserDeviceService = service;
				RegisterDeviceActions(true);
			}
			// Set outside the lock and after mUserDeviceService is assigned, so the poll thread
			// always finds a non-null service when it wakes for this signal.
			mReadyEvent.Set();
		}

		private void CheckEventsConfig()
		{
			try
			{
				// Any failure to read the property falls back to polling mode rather than leaving
				// the previous value in place.
				mUseEvents = CppLibs.GetPropertyBoolean("UIBackend.UseEvents");
				Log.Debug(String.Format("Config says {0} events.", mUseEvents ? "use" : "don't use"));
			}
			catch
			{
				Log.Error(String.Format("Failed to read {0}, disabling events.", "UIBackend.UseEvents"));
				mUseEvents = false;
			}
		}

		private void StartPollThread()
		{
			// The presence observer is created once and fed back into OnUserPresenceEvent and
			// OnConsoleOpen; the thread is a background thread, so it does not keep the process
			// alive.
			if (mPollThread == null)
			{
				if (mUserPresenceObserver == null)
				{
					mUserPresenceObserver = new UserPresenceObserver();
					mUserPresenceObserver.RegisterForNotifications();
					mUserPresenceObserver.SetHandler(this);
				}
				Log.Debug("Starting poll thread.");
				mPollThread = new Thread(PollDeviceServiceThread);
				mPollThread.IsBackground = true;
				mPollThread.Start();
			}
			else
			{
				Log.Warn("Poll thread already started.");
			}
		}
		private void CheckPolling()
		{
			switch (mPolling)
			{
				case PollThread.Disabled:
					Log.Debug("Poll thread is disabled.");
					CheckEventsConfig();
					break;
				case PollThread.Enabled:
					Log.Debug("Poll thread is enabled, but will not check for status updates.");
					CheckEventsConfig();
					StartPollThread();
					break;
				case PollThread.EnabledWithStatusUpdates:
					// Polling with updates is not compatible with events, as the updates may not be based on a correct state.
					Log.Debug("Poll thread is enabled and will manually poll for status. Events are disabled.");
					mUseEvents = false;
					StartPollThread();
					break;
				default:
					Log.Error("Unhandled PollThread value: " + mPolling.ToString());
					break;
			}
		}

		public void OnUserPresenceEvent(bool userPresent)
		{
				// Presence and console flags are combined in UpdatePollInterval, and either one
				// being active restores the active interval.
				mUserPresent = userPresent;
				UpdatePollInterval();
				Log.Debug("Poll interval updated to " + mPollInterval + "ms after user presence event");
		}

		public void OnConsoleOpen(bool consoleOpen)
		{
			mConsoleOpen = consoleOpen;
			UpdatePollInterval();
			Log.Debug("Poll interval updated to " + mPollInterval + "ms after console " + (consoleOpen ? "opened" : "closed"));
		}

		public void UpdatePollInterval()
		{
				// For example, with an idle factor of 4, an absent user and a closed console give
				// 2500 * 4 = 10000 ms; any presence resets the interval to 2500 ms.
				mPollInterval = kActivePollInterval;
				if (!mUserPresent && !mConsoleOpen)
				{
					mPollInterval *= CppLibs.GetIdleFactor();
				}
				mPollIntervalChanged.Set();
		}

		private void PollDeviceServiceThread()
		{
			// Persists across iterations: it is set while the last seen state is templating and
			// cleared when a state-change signal arrives.
			bool pollStateWhileTemplating = false;
			while (true)
			{
				try
				{
					bool pollOnServiceReady = false;
					bool pollServiceStatus = false;
					// On timeout WaitAny returns WaitHandle.WaitTimeout, which matches none of the
					// branches, so whether the thread queries is left to the checks below.
					int muxed = WaitHandle.WaitAny(new WaitHandle[] { mStopEvent, mReadyEvent, mUpdateEvent, mStateChangedEvent, mPollIntervalChanged }, mPollInterval);
					if (muxed == 0)
					{
						break;
					}
					else if (muxed == 1)
					{
						// Handle mReadyEvent indicating a connection to the device service.
						pollOnServiceReady = true;
						pollServiceStatus = true;
					}
					else if (muxed == 2)
					{
						// Handle mUpdateEvent indicating a callback for actions.
						pollServiceStatus = true;
					}
					else if (muxed == 3)
					{
						// Handle mStateChangedEvent indicating a call back for state change.
						pollServiceStatus = true;
						// Cleared here because a fresh query follows; the check after the query
						// sets it again if the state is still templating.
						pollStateWhileTemplating = false;
					}
					else if (muxed == 4)
					{
						// Handle mPollIntervalChanged indicating that the poll interval has changed.
						continue;
					}
					// Until the service has been fetched, a timeout does nothing and OnPoll is not
					// raised.
					if (mUserDeviceService == null)
					{
						continue;
					}

					bool delayingState;
					lock (mLastSeenLock)
					{
						delayingState = (mDelayedState != null);
					}

					// Only the first matching case applies, so mRetryNextPoll is cleared only when
					// events are on, no delay is pending and the state is not templating;
					// otherwise it stays set for a later iteration.
					if (!mUseEvents)
					{
						pollServiceStatus = true;
					}
					else if (delayingState)
					{
						// When delaying state, we need to poll to see if the delay should be complete.
						pollServiceStatus = true;
					}
					else if (pollStateWhileTemplating)
					{
						pollServiceStatus = true;
					}
					else if (mRetryNextPoll)
					{
						// Reset mRetryNextPoll as we're going to do some polling.
						mRetryNextPoll = false;
						Log.Debug("A previous state or actions update did not succeed, retrying now.");
						pollServiceStatus = true;
					}
					else if (mDisconnected)
					{
						pollServiceStatus = true;
					}

					if (pollServiceStatus)
					{
						// Both failures and successes inside this call update mRetryNextPoll,
						// mDisconnected stays set until a reconnect callback, and neither stops
						// the loop.
						UpdateActionsAndState();
					}

					// Signal that anyone waiting for mReadyEvent has finished.
					if (pollOnServiceReady)
					{
						// Raised after the update so ready listeners can rely on the initial
						// actions and state events having already been sent.
						NotifyServiceReady();
					}
					// Set flag for potential polling next time.
					lock (mLastSeenLock)
					{
						// A templating state forces a query on the next wake even in event mode,
						// so progress is tracked without callbacks.
						if (mLastSeenState is BrUserStateTemplating)
						{
							pollStateWhileTemplating = true;
						}
					}
					NotifyOnPoll();
				}
				catch (Exception ex)
				{
					// The catch keeps the thread looping after any failure, including exceptions
					// thrown by event handlers.
					Log.Error("Unexpected exception: " + ex);
				}
			}
		}

		private void UserDeviceService_StateChanged(UserStateType state)
		{
			Log.Debug(String.Format("State {0}", state));
			// In polling mode the callback only logs, because the thread will pick up the change
			// on its next timeout.
			if (mUseEvents)
			{
				Log.Debug("Events enabled - set mStateChangedEvent");
				mStateChangedEvent.Set();
			}
		}

		private void UserDeviceService_DoActions(ManagementAgentActionType action)
		{
			Log.Debug(String.Format("Action {0}", action));
			if (mUseEvents)
			{
				Log.Debug("Events enabled - set mUpdateEvent");
				mUpdateEvent.Set();
			}
		}

		// These just triger a refresh to make the server's connection state visible.
		private void UserDeviceService_Reconnected()
		{
			Log.Debug("Reconnnected");
			// The disconnect flag forces queries in event mode, so the connection state reaches
			// listeners even without further callbacks.
			mDisconnected = false;
			if (mUseEvents)
			{
				Log.Debug("Events enabled - set mUpdateEvent");
				mUpdateEvent.Set();
			}
		}
		private void UserDeviceService_Disconnected()
		{
			Log.Debug("Disconnected");
			mDisconnected = true;
			if (mUseEvents)
			{
				Log.Debug("Events enabled - set mUpdateEvent");
				mUpdateEvent.Set();
			}
		}

		private void UpdateActionsAndState()
		{
			// Actions are fetched first so the health that UpdateState recalculates already
			// includes the fresh actions list.
			UpdateActions();
			UpdateState();
		}

		private void UpdateActions()
		{
			// Ready logs an error when no service is present; the caller simply skips this update.
			if (!Ready())
			{
				return;
			}

			var actions = new List<BrManagementAgentAction>();
			var gotList = new ManagementAgentActionsList();
			try
			{
				using (new SlowCallLogger("GetCurrentActions"))
				{
					mUserDeviceService.GetCurrentActions(out gotList);
				}
				OnDeviceCallSucceeded();
				if (gotList.actions != IntPtr.Zero)
				{
					int actionSize = Marshal.SizeOf(typeof(ManagementAgentAction));
					for (int i = 0; i < gotList.length; i++)
					{
						// The elements are read by byte offset from the native array; for example,
						// with a struct size of 24, element 2 is read at base + 48.
						var cAction = (ManagementAgentAction)Marshal.PtrToStructure(new IntPtr(gotList.actions.ToInt64() + (actionSize * i)), typeof(ManagementAgentAction));
						actions.Add(new BrManagementAgentAction(cAction));
					}
				}
			}
			catch (Exception ex)
			{
				// Unavailability is logged once and not retried; other errors schedule a retry.
				// Either way the cached actions and listeners are left untouched.
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("userDeviceService.GetCurrentActions threw an exception: " + ex);
					mRetryNextPoll = true;
				}
				return;
			}
			finally
			{
				// Runs on success and on failure, after the elements have been copied into managed
				// objects, so the list holds no native memory.
				DeviceServiceStandIn.Comm.Free(mUserDeviceService, () => FreeNativeManagementActionsList(gotList), gotList.actions);
			}
			lock (mLastSeenLock)
			{
				mLastActions = actions;
			}

			// Health is recomputed before listeners hear about the actions, so a state event
			// raised later reflects them.
			UpdateHealth();
			NotifyCurrentActions(actions);
		}

		private void UpdateState()
		{
			if (!Ready())
			{
				return;
			}

			BrUserState brState = null;
			UserState nState = new UserState();
			try
			{
				using (new SlowCallLogger("GetStatus"))
				{
					mUserDeviceService.GetStatus(out nState);
				}
				// MarshalState may yield null for a status it does not recognise; that case is
				// handled under the lock below without notifying listeners.
				brState = BrUserState.MarshalState(nState);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("userDeviceService.UpdateState threw an exception: " + ex);
					mRetryNextPoll = true;
				}
				return;
			}
			finally
			{
				DeviceServiceStandIn.Comm.Free(mUserDeviceService, () => FreeNativeUserState(nState), nState.qualifier.disabled, nState.qualifier.stopped, nState.qualifier.blockedTransient);
			}
			Log.Verbose("GetStatus succeeded");

			lock (mLastSeenLock)
			{
				if (brState == null)
				{
					Log.Debug("Unknown state");
					return;
				}
				// Template data is folded into the new state before the delay decision, so a
				// delayed state also carries it.
				UpdateTemplateStatus(brState);
				DelayStatus delay = DelayState(brState);
				if (delay != DelayStatus.NoDelay)
				{
					if (delay == DelayStatus.StartDelay)
					{
						mDelayStartTime = DateTime.UtcNow;
					}
					// While delaying, the last accepted state object is changed in place to show
					// the new status and help text, and that object is what listeners receive; it
					// is non-null here because DelayState never delays without one.
					mDelayedState = brState;
					Log.Verbose("Delayed state: " + brState);
					mLastSeenState.CurrentStatusString = brState.StatusString;
					mLastSeenState.CurrentHelpString = brState.HelpString;
					brState = mLastSeenState;
				}
				else
				{
					// Accepting a state clears any pending delay, so a later transient state
					// starts a fresh timer.
					mDelayedState = null;
					mDelayStartTime = DateTime.MinValue;
					if (mLastSeenState == null || mLastSeenState.LogStateChange(brState))
					{
						Log.Debug("New state: " + brState);
					}
					else
					{
						Log.Verbose("Normal state: " + brState);
					}
					mLastSeenState = brState;
					UpdateHealth();
				}
				NotifyStateChanged(brState, mLastHealth);
			}
		}

		private void UpdateTemplateStatus(BrUserState brState)
		{
			// Looks up the SID at most once, then reads the overall template state and the
			// usable-template flag and writes both into brState.
			if (brState == null || !Ready())
			{
				return;
			}
			OverallTemplateCreateData templateData = new OverallTemplateCreateData();
			try
			{
				lock (mCurrentSessionUserSidLock)
				{
					if (mCurrentSessionUserSid == null)
					{
						mUserDeviceService.GetUserSid(out mCurrentSessionUserSid);
					}
				}
				using (new SlowCallLogger("GetOverallUserTemplateCreateState"))
				{
					mUserDeviceService.GetOverallUserTemplateCreateState(mCurrentSessionUserSid, out templateData);
				}
				int usable = 0;
				using (new SlowCallLogger("IsUsableTemplateAvailable"))
				{
					mUserDeviceService.IsUsableTemplateAvailable(out usable);
				}
				brState.SetInitializationState(templateData, Helpers.BoolIntToBool(usable));
				OnDeviceCallSucceeded();
				mLoggingNoTemplate = true;
			}
			catch (Exception ex)
			{
				COMException ce = ex as COMException;
				// ERROR_NOT_FOUND means no templates exist: the state is marked not initialised
				// and the info message is logged only once until a call succeeds.
				if (ce != null && ce.ErrorCode == Constants.Win.ERROR_NOT_FOUND)
				{
					if (mLoggingNoTemplate)
					{
						Log.Info("Device service reports no previous templates available (future reports supressed until call succeeds)");
						mLoggingNoTemplate = false;
					}
					brState.SetNotInitializedState();
				}
				else if (!HandleUnavailableEx(ex))
				{
					// In stopped, pending-update or checking states a failure here is only logged
					// at debug level and no retry is scheduled.
					if (brState is BrUserStateStopped
						|| brState is BrUserStatePendingAutoUpdates
						|| brState is BrUserStateCheckingRequirement
						|| brState is BrUserStateCheckingMachineStatus
						|| brState is BrUserStateCheckingTemplate
						)
					{
						Log.Debug("Ignoring exception: " + ex);
					}
					else
					{
						Log.Error("Exception: " + ex);
						mRetryNextPoll = true;
					}
				}
			}
		}

		// Determine whether the state change should be delayed. LastSeenStateLock should be held before calling.
		private DelayStatus DelayState(BrUserState newState)
		{
			// Called with mLastSeenLock already held, and the lock is reentrant. A transient state
			// starts a delay if it differs from the last seen device state or the last seen state
			// was not transient; once a delay is running, a different device state restarts it,
			// and otherwise the delay continues until 3 whole seconds have passed. Stopped states
			// follow the same pattern with 8 seconds and ignore whether the last state was
			// transient.
			lock (mLastSeenLock)
			{
				if (mLastSeenState == null)
				{
					return DelayStatus.NoDelay;
				}
				if (newState.Temporary)
				{
					if (mDelayedState == null)
					{
						if (newState.DeviceState != mLastSeenState.DeviceState || !mLastSeenState.Temporary)
						{
							return DelayStatus.StartDelay;
						}
						else
						{
							return DelayStatus.NoDelay;
						}
					}
					else
					{
						if (newState.DeviceState != mDelayedState.DeviceState)
						{
							return DelayStatus.StartDelay;
						}
						else
						{
							// The cast truncates, so a delay started 3.9 s ago counts as 3 and
							// ends the delay, while 2.9 s counts as 2 and continues it.
							int delayTime = (int)(DateTime.UtcNow.Subtract(mDelayStartTime)).TotalSeconds;
							if (3 > delayTime)
							{
								return DelayStatus.ContinueDelay;
							}
							else
							{
								return DelayStatus.NoDelay;
							}
						}
					}
				}
				else if (newState is BrUserStateStopped)
				{
					if (mDelayedState == null)
					{
						if (newState.DeviceState != mLastSeenState.DeviceState)
						{
							return DelayStatus.StartDelay;
						}
						else
						{
							return DelayStatus.NoDelay;
						}
					}
					else
					{
						if (newState.DeviceState != mDelayedState.DeviceState)
						{
							return DelayStatus.StartDelay;
						}
						else
						{
							int stoppedDelayTime = (int)(DateTime.UtcNow.Subtract(mDelayStartTime)).TotalSeconds;
							if (8 > stoppedDelayTime)
							{
								return DelayStatus.ContinueDelay;
							}
							else
							{
								return DelayStatus.NoDelay;
							}
						}
					}
				}
			}
			return DelayStatus.NoDelay;
		}

		private bool Ready()
		{
			// Unlike IsReady, this logs an error, so it is used only where a fetched service is
			// expected.
			if (mUserDeviceService == null)
			{
				Log.Error("Service has not been fetched.");
				return false;
			}
			else
			{
				return true;
			}
		}

		public bool IsReady()
		{
			if (mUserDeviceService == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		// Handle exceptions if the service is unavailable, rethrow otherwise.
		private bool HandleUnavailableEx(Exception ex)
		{
			// Returns true only for MK_E_UNAVAILABLE, logging it once until OnDeviceCallSucceeded
			// resets the flag; on false the callers log the error and may retry.
			COMException ce = ex as COMException;
			if (ce != null && ce.ErrorCode == Constants.Win.MK_E_UNAVAILABLE)
			{
				if (mLoggingNoService)
				{
					Log.Debug("Device service unavailable");
				}
				mLoggingNoService = false;
				return true;
			}
			return false;
		}
		private void OnDeviceCallSucceeded()
		{
			if (!mLoggingNoService)
			{
				Log.Debug("Device service available");
			}
			mLoggingNoService = true;
		}

		private void NotifyCurrentActions(List<BrManagementAgentAction> actions)
		{
			// The local copy keeps a concurrent unsubscribe from nulling the delegate between the
			// check and the calls; handlers run in order, and one that throws stops the handlers
			// after it.
			var oh = OnActionsChanged;
			if (oh != null)
			{
				var args = new ActionsChangedArgs()
				{
					CurrentActions = actions
				};
				Delegate[] invkList = oh.GetInvocationList();
				foreach (EventHandler<ActionsChangedArgs> handler in invkList)
				{
					handler(this, args);
				}
			}
		}

		private void NotifyStateChanged(BrUserState state, BrHealthStatus health)
		{
			// Called while mLastSeenLock is held, so handlers run under that lock.
			var oh = OnStateChanged;
			if (oh != null)
			{
				var args = new StateChangedArgs()
				{
					State = state,
					Health = health
				};
				Delegate[] invkList = oh.GetInvocationList();
				foreach (EventHandler<StateChangedArgs> handler in invkList)
				{
					handler(this, args);
				}
			}
		}
		private void NotifyServiceReady()
		{
			var oh = OnServiceReady;
			if (oh != null)
			{
				oh(this, null);
			}
		}

		private void NotifyOnPoll()
		{
			var oh = OnPoll;
			if (oh != null)
			{
				oh(this, null);
			}
		}

		// Simple helper to avoid try/catch for everything.
		private bool TryDeviceCall(Action d)
		{
			// Returns true only if the call completed without throwing; unavailability is logged
			// once, and other failures are logged without any retry.
			try
			{
				using (new SlowCallLogger(d.Method.Name))
				{
					d();
				}
				OnDeviceCallSucceeded();
				return true;
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error(d.Method.Name + " caused exception when calling device service: " + ex);
				}
			}
			return false;
		}

		// Recalculates device health (i.e. after a new action or state).
		private void UpdateHealth()
		{
			// The old health object is kept when the new one Matches it, so reference comparisons
			// by listeners see no change.
			lock (mLastSeenLock)
			{
				BrHealthStatus newHealth = GetHealth(mLastActions, mLastSeenState);
				newHealth.Mutate();
				if (mLastHealth == null || !mLastHealth.Matches(newHealth))
				{
					mLastHealth = newHealth;
				}
			}
		}

		// The main logic for determining device health - based on policy settings, device state and active actions.
		private static BrHealthStatus GetHealth(List<BrManagementAgentAction> lastActions, BrUserState lastState)
		{
			// Checks run in order and the first match wins. For example, a non-disabled templating
			// state that is fully protected and not in progress or cancelling skips the templating
			// branch and continues to the per-user checks below.
			if (!CppLibs.IsProductActivated())
			{
				return new BrHealthStatus(BrHealth.Maintenance);
			}

			if (CppLibs.IsIsolationPassive())
			{
				return new BrHealthStatus(BrHealthMaintenanceReason.IsolationIsPassive);
			}

			// State unknown.
			if (lastState == null)
			{
				return new BrHealthStatus(BrHealth.Unknown);
			}

			bool blocked = lastState is BrUserStateBlocked;
			bool disabled = lastState.IsDisabled;
			BrUserStateNoTemplate noTemplateState = lastState as BrUserStateNoTemplate;
			bool noTemplateStateLastTemplateFailed = noTemplateState != null && noTemplateState.Status != null && noTemplateState.Status.Failed;
			if (BrHealthStatus.IsPreparingForFirstUse() && !blocked && !disabled && !noTemplateStateLastTemplateFailed)
			{
				return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUse);
			}

			// Templating cases are all maintenance - either templating too incomplete to use,
			// (partially) templating OK
			BrUserStateTemplating templatingState = lastState as BrUserStateTemplating;
			if (templatingState != null && !templatingState.IsDisabled)
			{
				if (!templatingState.AllProtected)
				{
					return new BrHealthStatus(BrHealth.Maintenance);
				}
				else if (templatingState.CurrentUserInProgress || templatingState.CurrentUserCancelling)
				{
					return new BrHealthStatus(BrHealth.MaintenanceRunning);
				}
			}
			// Other odd states are handled individually.
			else if (lastState is BrUserStateStopped)
			{
				return new BrHealthStatus(BrHealth.Error);
			}
			else if (lastState is BrUserStateBlocked)
			{
				BrUserStateBlocked blockedState = lastState as BrUserStateBlocked;
				if (blockedState.IsExpected)
				{
					return new BrHealthStatus(BrHealthMaintenanceReason.ExpectedBlockedState);
				}
				else if (blockedState.IsIrrelevant)
				{
					return new BrHealthStatus(BrHealth.Functional);
				}
				else
				{
					return new BrHealthStatus(BrHealth.Error);
				}
			}

			else if (lastState is BrUserStateChecking)
			{
				return new BrHealthStatus(BrHealth.Maintenance);
			}

			// OK for the rest of these cases.
			// Per-user status.
			if (lastState.IsDisabled)
			{
				return new BrHealthStatus(BrHealth.Disabled);
			}
			// No template while not initialising is an error for the current version and
			// maintenance otherwise.
			if (lastState.CurrentUserTemplateState == UserTemplateState.NoTemplate
				&& lastState.InitState == InitializationState.NotInitializing
				)
			{
				if (Utils.IsThisVersionCurrent())
				{
					return new BrHealthStatus(BrHealth.Error);
				}
				else
				{
					return new BrHealthStatus(BrHealth.Maintenance);
				}
			}

			// Health status overrides for several specific conditions - happen to be mutually exclusive.
			bool lastUpdateFailed = BrManagementAgentAction.ListContains(lastActions, ManagementAgentActionType.LastTemplatingUpdatesFailed);
			bool lastReinitBlocked = BrManagementAgentAction.ListContains(lastActions, ManagementAgentActionType.LastTemplateCreateFailedOnAction);
			bool lastTemplateCreateFailed = (lastState.LastUserTemplateStatus != null && lastState.LastUserTemplateStatus.Failed);
			// A failed update or template creation outranks a blocked reinit; a cancelled attempt
			// reports the cancellation ahead of the reinit and init failure cases.
			if (lastUpdateFailed || lastTemplateCreateFailed)
			{
				if (lastState.LastTemplateCancelled())
				{
					return new BrHealthStatus(BrHealthWarningReason.InitCancelled);
				}
				else if (lastState.CurrentUserInitialized)
				{
					return new BrHealthStatus(BrHealthWarningReason.ReinitFailed);
				}
				else
				{
					return new BrHealthStatus(BrHealthWarningReason.InitFailed);
				}
			}
			else if (lastReinitBlocked)
			{
				return new BrHealthStatus(BrHealthWarningReason.InitBlocked);
			}

			return new BrHealthStatus(BrHealth.Functional);
		}

		// Public API to request a fetch of application stats for an activated device.
		// Results in the stats on success, null otherwise.
		public BrApplicationStats BrGetApplicationStats(bool captureScreenImage, bool includeRuntimeStats, bool includeStandBy)
		{
			// Each boolean option is passed as 1 or 0; the native stats are freed in the finally
			// block whether or not the conversion succeeded.
			if (!Ready())
			{
				return null;
			}
			BrApplicationStats brStats = null;
			ApplicationStats stats = new ApplicationStats();
			try
			{
				ApplicationStatsOptions options;
				options.captureScreenImage = captureScreenImage ? 1 : 0;
				options.includeStandBy = includeStandBy ? 1 : 0;
				options.includeVMRuntimeStats = includeRuntimeStats ? 1 : 0;

				using (new SlowCallLogger("GetApplicationStats"))
				{
					mUserDeviceService.GetApplicationStats(options, out stats);
				}
				brStats = new BrApplicationStats(stats);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			finally
			{
				DeviceServiceStandIn.Comm.Free(mUserDeviceService, () => FreeNativeApplicationStats(stats));
			}
			return brStats;
		}

		public BrActiveVMStats BrGetActiveVMStats()
		{
			// Returns null when the service is missing or the call fails; the native struct is
			// converted as is, with no free call.
			if (!Ready())
			{
				return null;
			}
			BrActiveVMStats brStats = null;
			ActiveVMStats stats = new ActiveVMStats();
			try
			{
				using (new SlowCallLogger("GetActiveVMStats"))
				{
					mUserDeviceService.GetActiveVMStats(out stats);
				}
				brStats = new BrActiveVMStats(stats);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return brStats;
		}

		public BrCumulativeVMStats BrGetCumulativeVMStats()
		{
			// Same pattern as BrGetActiveVMStats: null on a missing service or on failure.
			if (!Ready())
			{
				return null;
			}
			BrCumulativeVMStats brStats = null;
			CumulativeVMStats stats = new CumulativeVMStats();
			try
			{
				using (new SlowCallLogger("GetCumulativeVMStats"))
				{
					mUserDeviceService.GetCumulativeVMStats(out stats);
				}
				brStats = new BrCumulativeVMStats(stats);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return brStats;
		}

		public bool BrDisable(string reason)
		{
			// False means either no service or a call that threw; true only says the request was
			// accepted without an exception.
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.Disable(reason);
			});
		}

		public void BrActivate(ActivationRequestType activationRequestType = ActivationRequestType.LiveActivationCheck)
		{
			// The call result is discarded, so callers cannot tell whether activation was
			// requested.
			if (!Ready())
			{
				return;
			}
			TryDeviceCall(() =>
			{
				mUserDeviceService.Activate(activationRequestType);
			});
		}

		public void BrActivateIfNotInFactory()
		{
			BrActivate(ActivationRequestType.LiveActivationCheck);
		}

		public void BrActivateIfAppsInstalled()
		{
			BrActivate(ActivationRequestType.LiveActivationApplicationCheck);
		}

		public bool BrStartTemplateCreation(string reason)
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				// Requests a reboot-type reinit with a 1-second delay; the return value only
				// reflects whether the request call succeeded.
				uint rebootDelaySeconds = 1;
				mUserDeviceService.RequestReinitMachine((int)MachineReinitType.Reboot, reason, rebootDelaySeconds);
			});
		}

		public bool BrCancelTemplate(string reason)
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.CancelAllTemplateRequests(reason);
			});
		}

		public BrUserDirectoryRecord BrGetCurrentUserDirectory()
		{
			if (!Ready())
			{
				return null;
			}
			BrUserDirectoryRecord brUserDir = null;
			UserDirectoryRecordCOM udr = default(UserDirectoryRecordCOM);
			// On failure the record stays null; udr starts as the default struct until the call
			// fills it.
			try
			{
				using (new SlowCallLogger("GetCurrentUserDirectory"))
				{
					mUserDeviceService.GetCurrentUserDirectory(out udr);
				}
				brUserDir = new BrUserDirectoryRecord(udr);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return brUserDir;
		}

		public BrKryptonDeviceCapabilities BrFindDeviceCapabilities()
		{
			if (!Ready())
			{
				return null;
			}
			BrKryptonDeviceCapabilities brCaps = null;
			KryptonDeviceCapabilities caps = default(KryptonDeviceCapabilities);
			try
			{
				using (new SlowCallLogger("FindDeviceCapabilities"))
				{
					// Only the Type_Krypton_DM capabilities are requested; null comes back if the
					// service is missing or the call fails.
					mUserDeviceService.FindDeviceCapabilities(KryptonDeviceCapabilitiesType.Type_Krypton_DM, out caps);
				}
				brCaps = new BrKryptonDeviceCapabilities(caps);
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return brCaps;
		}

		public void BrCreateLavaTrace(Int32 vmId)
		{
			if (!Ready())
			{
				return;
			}
			TryDeviceCall(() =>
			{
				mUserDeviceService.CreateLavaTrace(vmId);
			});
		}


		public string BrGetThreatName(string hash)
		{
			// An empty string stands for no service, no hash or a failed call; otherwise the
			// service's value is returned.
			if (!Ready())
			{
				return "";
			}
			if (String.IsNullOrEmpty(hash))
			{
				return "";
			}
			string threatName = "";
			try
			{
				using (new SlowCallLogger("GetThreatName"))
				{
					mUserDeviceService.GetThreatName(hash, 8, out threatName);
				}
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return threatName;
		}

		public bool BrCanExtensionBeOpenedInuVM(string fileExt)
		{
			if (!Ready())
			{
				return false;
			}
			if (String.IsNullOrEmpty(fileExt))
			{
				return false;
			}
			// Stays 0 when the call fails, so failure reads as not openable.
			int openable = 0;
			try
			{
				using (new SlowCallLogger("CanExtensionBeOpenedInuVM"))
				{
					mUserDeviceService.CanExtensionBeOpenedInuVM(fileExt, out openable);
				}
				OnDeviceCallSucceeded();
			}
			catch (Exception ex)
			{
				if (!HandleUnavailableEx(ex))
				{
					Log.Error("Exception when calling the device service: " + ex);
				}
			}
			return Helpers.BoolIntToBool(openable);
		}

		public bool BrOpenQuarantinedFile(string hash, string filePath)
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.OpenSureSenseQuarantineFileInUCVM(hash, filePath);
			});
		}

		public bool BrSetLogLevelConfig(int value)
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.SetLogLevelConfig(value);
			});
		}

		#region Native Methods
		// DllImports must be directly in the enclosing class.
		[DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int FreeUserState(ref UserState s);
		/// <summary>
		/// These wrappers take the struct by value and pass that copy by ref to the native free,
		/// and they are used as callbacks in the finally blocks above.
		/// </summary>
		public void FreeNativeUserState(UserState state)
		{
			FreeUserState(ref state);
		}
		[DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int FreeApplicationStats(ref ApplicationStats s);
		public void FreeNativeApplicationStats(ApplicationStats stats)
		{
			FreeApplicationStats(ref stats);
		}
		[DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int FreeManagementActionsList(ref ManagementAgentActionsList s);
		public void FreeNativeManagementActionsList(ManagementAgentActionsList list)
		{
			FreeManagementActionsList(ref list);
		}
		#endregion
	}
}
