/*
 * Shows a status window that polls a device service on a background thread and pushes the results
 * into bound collections and status-bar text on the UI thread. The constructor chooses Easy or
 * Advanced mode, wires the thumbnail and detail panes, sort groups and Ctrl+key toggles for that
 * mode, and starts the poll thread. In Advanced mode, the toggles change pane visibility, the grid
 * rows, the width limits and the on-screen position. mStopThread and mUpdateComplete coordinate
 * the poll thread with closing and with pending dispatcher updates. Closing stops the thread
 * before stopping the device service.
 */
using ValneMex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BellaLia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class BellaLia_MainWindow : Window
	{
		#region Fields

		// How often to produce a debug log message
		// When the update code runs fast this can end up a huge amount of log data
		const int kPollSleepMs = 1 * 1000; // 1 second
		/// <summary>
		/// 180 polls of 1000 ms each, so detail logging happens on every 180th poll, about once
		/// every three minutes.
		/// </summary>
		const int kPollDebugPeriod = 180 * kPollSleepMs; // multiplied by # of ms per poll

		// Limit number of slow update warnings within the same window.
		const int kPollPerfWarnings = 3;
		/// <summary>
		/// An update slower than this many milliseconds counts toward the kPollPerfWarnings limit.
		/// </summary>
		const int kPollPerfMaxMs = 2000;

		// The default width of the window
		const double kDefaultWidth = 420;
		// The width when the uVms details pane is visible
		const double kDetailsWidth = 420;
		// The minimum width when both the thumbnails and the details panes are visible
		const double kExtendWidth = 840;

		/// <summary>
		/// Set by MainAppWindow_Closing; the poll loop and UpdateGUIContent check it to stop early.
		/// </summary>
		private ManualResetEvent mStopThread = new ManualResetEvent(false);
		/// <summary>
		/// Starts signalled so the first update can proceed. UpdateGUIContent resets it by waiting,
		/// and the dispatched UI work sets it again, so at most one UI update is queued at a time.
		/// </summary>
		private AutoResetEvent mUpdateComplete = new AutoResetEvent(true);

		private DeviceServiceSM mDeviceService;

		/// <summary>
		/// Filled only through UpdateAll on the UI thread, so bound controls update through data
		/// binding.
		/// </summary>
		DetailCollection<AppDetail> mAppDetails = new DetailCollection<AppDetail>();
		DetailCollection<VmDetail> mVmDetails = new DetailCollection<VmDetail>();

		Thread mThread = null;

		private enum Mode
		{
			Easy,
			Advanced,
		}
		/// <summary>
		/// Stays Easy unless InitializeMode finds a developer key and a defined mode value.
		/// </summary>
		private Mode mMode = Mode.Easy;

		/// <summary>
		/// Used by ToggleExtendedModeAndAdjustSize and ResizeDetailPanes to decide which panes are
		/// visible.
		/// </summary>
		List<UIElement> mThumbnailPaneList;
		List<UIElement> mDetailPaneList;

		// Once we see the first Protected kind VM, keep displaying the tooltip in the status bar
		private bool mSeenProtectedVms = false;

		#endregion

		#region Constructor
		public BellaLia_MainWindow ()
		{
			InitializeComponent ();
			Utils.RegisterForBringToFront (this);
			Utils.SetWindowFlowDirection (this);

			mDeviceService = new DeviceServiceSM ();
			mDeviceService.BeginFetch ();

			Width = kDefaultWidth;
			// Starts the window three widths left of the virtual screen's left edge;
			// MainAppWindow_Loaded later moves it with SetDefaultWindowPosition.
			Left = SystemParameters.VirtualScreenLeft - Width * 3;

			InitializeMode ();

			MainAppWindow.Topmost = CppLibs.GetPropertyBoolean( "StatusMonitor.AlwaysOnTop" );

			mThumbnailPaneList = new List<UIElement> { VmThumbnailStack };
			mDetailPaneList = new List<UIElement> { AppDetailsGeneral, VmDetailsActivity, VmDetailsMemory };

			VmThumbnailStack.ItemsSource = mVmDetails;

			// In Easy mode the detail grids get no data source, column views or key bindings, and
			// they stay collapsed.
			if (mMode != Mode.Easy)
			{
				AppDetailsGeneral.ItemsSource = mAppDetails;
				VmDetailsActivity.ItemsSource = mVmDetails;
				VmDetailsMemory.ItemsSource = mVmDetails;
			}

			// appGroup stays null in Easy mode; it is only used by GenerateColumns in the Advanced
			// branch below.
			SortableGroup vmGroup = null;
			SortableGroup appGroup = null;
			if (mMode == Mode.Easy)
			{
				vmGroup = new SortableGroup (
					"VmId", System.ComponentModel.ListSortDirection.Descending,
					new List<ItemsControl>
					{
						VmThumbnailStack
					});
			}
			else
			{
				vmGroup = new SortableGroup (
					"VmId", System.ComponentModel.ListSortDirection.Descending,
					new List<ItemsControl>
					{
						VmThumbnailStack,
						VmDetailsActivity,
						VmDetailsMemory
					});

				appGroup = new SortableGroup (
					"ProxyId", System.ComponentModel.ListSortDirection.Descending,
					new List<ItemsControl>
					{
						AppDetailsGeneral
					});
			}
			// Check where the groups are initialized above, if you add any visible controls
			VmThumbnailStack.Visibility = Visibility.Visible;
			AppDetailsGeneral.Visibility = Visibility.Collapsed;
			VmDetailsActivity.Visibility = Visibility.Collapsed;
			VmDetailsMemory.Visibility = Visibility.Collapsed;

			// Document, preview and website counts are shown only for the enterprise product; the
			// VM state summary starts hidden until a detail pane is shown.
			ShowBasicStatusBarDetails (CppLibs.IsEnterpriseProduct ());
			ShowExtraStatusBarDetails (false);

			if (mMode != Mode.Easy)
			{
				AppDetailsGeneral.View = GenerateColumns ((Style)Resources["LeftAlignHeader"], appGroup, AppDetail.ColumnDescriptions ());
				VmDetailsActivity.View = GenerateColumns ((Style)Resources["LeftAlignHeader"], vmGroup, VmDetail.ActivityColumnDescriptions ());
				VmDetailsMemory.View = GenerateColumns ((Style)Resources["LeftAlignHeader"], vmGroup, VmDetail.MemoryColumnDescriptions ());

				BindActionToCtrlPlusKey (Key.P, ToggleVisibleAppActivity);
				BindActionToCtrlPlusKey (Key.N, ToggleVisibleVmActivity);
				BindActionToCtrlPlusKey (Key.M, ToggleVisibleVmMemory);
				BindActionToCtrlPlusKey (Key.K, ToggleVisibleThumbnailStack);
			}

			// A background thread does not keep the process alive if the window closes before the
			// join completes.
			mThread = new Thread (PollThreadLoop);
			mThread.IsBackground = true;
			mThread.Start ();

		}
		#endregion

		#region Grid Definition handling
		private static RowDefinition StarRow ()
		{
			return new RowDefinition { Height = new GridLength (1, GridUnitType.Star) };
		}

		private static RowDefinition PixelRow (double pixels)
		{
			return new RowDefinition { Height = new GridLength (pixels, GridUnitType.Pixel) };
		}

		void ResizeDetailPanes ()
		{
			// Rows are rebuilt only for visible panes, so collapsed panes keep their old row index
			// but take no space.
			var visiblePanes = mDetailPaneList.Where (el => el.Visibility == Visibility.Visible).ToArray ();
			int numPanes = visiblePanes.Length;
			if (numPanes == 0)
			{
				return;
			}

			// Must be done before the row ops
			DetailPanes.RowDefinitions.Clear ();

			// Each visible pane gets a star row at an even index and a 5-pixel separator row after
			// it. i takes the values 0, 2, …, 2(n-1), all below 2n-1, so with three panes the rows
			// are star, sep, star, sep, star, sep, and the panes sit in rows 0, 2 and 4.
			int i = 0;
			const double paneSep = 5;
			foreach (var pane in visiblePanes)
			{
				DetailPanes.RowDefinitions.Add (StarRow ());
				if (i < (numPanes * 2 - 1))
				{
					DetailPanes.RowDefinitions.Add (PixelRow (paneSep));
				}
				pane.SetValue (Grid.RowProperty, i);
				i += 2;
			}
		}
		#endregion

		#region Common Routines
		void ShowBasicStatusBarDetails (bool show)
		{
			var visible = Helpers.BoolToVisiblity (show);
			StatusDocuments.Visibility = visible;
			StatusPreviews.Visibility = visible;
			StatusWebsites.Visibility = visible;
		}

		void ShowExtraStatusBarDetails (bool show)
		{
			StatusVMStates.Visibility = Helpers.BoolToVisiblity (show);
		}

		/// <summary>
		/// Flips between Visible and Collapsed, then recomputes width limits and pulls the window
		/// back on screen, because a width change can push an edge off a monitor.
		/// </summary>
		void ToggleVisibility (UIElement elem)
		{
			elem.Visibility = Helpers.BoolToVisiblity (elem.Visibility == Visibility.Collapsed);
			ToggleExtendedModeAndAdjustSize ();
			SnapToVisibleArea ();
		}

		void ToggleVisibleAppActivity ()
		{
			ToggleVisibility (AppDetailsGeneral);
			ResizeDetailPanes ();
		}

		void ToggleVisibleVmActivity ()
		{
			ToggleVisibility (VmDetailsActivity);
			ResizeDetailPanes ();
		}

		void ToggleVisibleVmMemory ()
		{
			ToggleVisibility (VmDetailsMemory);
			ResizeDetailPanes ();
		}

		void ToggleVisibleThumbnailStack ()
		{
			ToggleVisibility (VmThumbnailStack);
		}

		void ToggleExtendedModeAndAdjustSize ()
		{
			// Both panes visible needs the extended minimum width; details alone need
			// kDetailsWidth; otherwise the width is fixed at kDefaultWidth.
			bool isThumbMode = mThumbnailPaneList.Any (elem => elem.Visibility == Visibility.Visible);
			bool isDetailsMode = mDetailPaneList.Any (elem => elem.Visibility == Visibility.Visible);
			if (isThumbMode && isDetailsMode)
			{
				MinWidth = kExtendWidth;
				ClearValue (MaxWidthProperty);
				ShowExtraStatusBarDetails (true);
			}
			else if (isDetailsMode)
			{
				MinWidth = kDetailsWidth;
				ClearValue (MaxWidthProperty);
				ShowExtraStatusBarDetails (true);
			}
			else
			{
				// Sets MinWidth and MaxWidth to the same value, which fixes the width while only
				// thumbnails are shown.
				MinWidth = MaxWidth = kDefaultWidth;
				ShowExtraStatusBarDetails (false);
			}

			// Switching to Normal and back to Maximized applies the maximized bounds again under
			// the new width limits.
			if (WindowState == WindowState.Maximized)
			{
				if (Width <= MinWidth || Width >= MaxWidth)
				{
					WindowState = WindowState.Normal;
					WindowState = WindowState.Maximized;
				}
			}
		}

		/// <summary>
		/// Screen.WorkingArea is in device pixels, so the WPF point is converted first. At 150%
		/// scaling, WPF point (100, 200) becomes device (150, 300).
		/// </summary>
		bool IsWpfPointOnScreen (Point pt, System.Windows.Forms.Screen screen)
		{
			var devicePoint = RealPixelsFromWpf (this, pt);
			return screen.WorkingArea.Contains ((int)devicePoint.X, (int)devicePoint.Y);
		}

		bool IsRightTopCornerOnAScreen ()
		{
			Point topRight = new Point (Left + Width, Top);
			return System.Windows.Forms.Screen.AllScreens.Any (screen => IsWpfPointOnScreen (topRight, screen));
		}

		bool IsLeftTopCornerOnAScreen ()
		{
			Point topLeft = new Point (Left, Top);
			return System.Windows.Forms.Screen.AllScreens.Any (screen => IsWpfPointOnScreen (topLeft, screen));
		}

		System.Windows.Forms.Screen FindScreenWithLeftTopCorner ()
		{
			Point topLeft = new Point (Left, Top);
			return System.Windows.Forms.Screen.AllScreens.FirstOrDefault (screen => IsWpfPointOnScreen (topLeft, screen));
		}

		System.Windows.Forms.Screen FindScreenWithRightTopCorner ()
		{
			Point topRight = new Point (Left + Width, Top);
			return System.Windows.Forms.Screen.AllScreens.FirstOrDefault (screen => IsWpfPointOnScreen (topRight, screen));
		}

		/// <summary>
		/// Each top corner is checked on its own. If the right corner is off every screen, the
		/// window is aligned to the right edge of the screen holding its left corner, and the
		/// reverse for the left corner. If neither corner is on a screen, the default position is
		/// used and the primary screen is used for alignment.
		/// </summary>
		void SnapToVisibleArea ()
		{
			if (IsRightTopCornerOnAScreen () && IsLeftTopCornerOnAScreen ())
			{
				return;
			}

			// The corner checks are repeated because moving for the right corner may bring the
			// left corner back on screen.
			if (!IsRightTopCornerOnAScreen ())
			{
				var closestScreen = FindScreenWithLeftTopCorner ();
				if (closestScreen == null)
				{
					SetDefaultWindowPosition ();
					closestScreen = System.Windows.Forms.Screen.PrimaryScreen;
				}
				// Snap to right of screen
				var wpfTopPoint = RealPixelsToWpf (this, new Point (0.0, Top));
				var wpfTop = wpfTopPoint.Y;
				var pixelPos = RealPixelsToWpf (this, new Point (closestScreen.WorkingArea.Right, wpfTop));
				Left = pixelPos.X - Width;
			}
			if (!IsLeftTopCornerOnAScreen ())
			{
				var closestScreen = FindScreenWithRightTopCorner ();
				if (closestScreen == null)
				{
					SetDefaultWindowPosition ();
					closestScreen = System.Windows.Forms.Screen.PrimaryScreen;
				}
				// Snap to left of screen
				var wpfTopPoint = RealPixelsToWpf (this, new Point (0.0, Top));
				var wpfTop = wpfTopPoint.Y;
				var pixelPos = RealPixelsToWpf (this, new Point (closestScreen.WorkingArea.Left, wpfTop));
				Left = pixelPos.X;
			}
		}

		/// <summary>
		/// The window covers 10% to 90% of the primary working-area height, with its right edge on
		/// the working area's right edge.
		/// </summary>
		void SetDefaultWindowPosition ()
		{
			// Span from 10% to 90% of the height along the right side of the PRIMARY monitor
			// Use primary for consistency.
			var screen = System.Windows.Forms.Screen.PrimaryScreen;
			var screenW = screen.WorkingArea.Right;
			var screenH = screen.WorkingArea.Height;
			var screenStartY = screen.WorkingArea.Top;

			// For a working area with Top 0, Height 1000 and Right 1920 at 100% scale, the top
			// point is (1920, 100) and the bottom is (1920, 900). This gives Top 100, Height 800
			// and Left 1920 minus Width.
			var topRight = RealPixelsToWpf (this, new Point (screenW, (screenStartY) + (screenH * 0.10)));
			var bottomRight = RealPixelsToWpf (this, new Point (screenW, (screenStartY) + (screenH * 0.90)));

			Left = topRight.X - Width;
			Top = topRight.Y;
			Height = bottomRight.Y - topRight.Y;
		}

		private void ScrollViewer_PreviewMouseWheel (object sender, MouseWheelEventArgs e)
		{
			if (sender is ScrollViewer scrollViewer)
			{
				// Any wheel movement scrolls a full page, whatever the size of the delta. Marking
				// the event handled stops the default line scroll.
				if (e.Delta > 0)
					scrollViewer.PageUp ();
				else
					scrollViewer.PageDown ();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Convert a point in Real Pixels to a point in Wpf Pixels.
		/// </summary>
		static Point RealPixelsToWpf (Window w, Point p)
		{
			// Requires the window to have a presentation source, so it cannot run before the
			// window is shown.
			var t = PresentationSource.FromVisual (w).CompositionTarget.TransformFromDevice;
			return t.Transform (p);
		}
		/// <summary>
		/// Convert a point in Wpf Pixels to a point in Real Pixels.
		/// </summary>
		static Point RealPixelsFromWpf (Window w, Point p)
		{
			var t = PresentationSource.FromVisual (w).CompositionTarget.TransformToDevice;
			return t.Transform (p);
		}
		#endregion

		#region Window Events
		/// <summary>
		/// Runs after the window has a presentation source, which the pixel conversions in
		/// SetDefaultWindowPosition need.
		/// </summary>
		void MainAppWindow_Loaded (object sender, RoutedEventArgs e)
		{
			CheckTheme ();

			ToggleExtendedModeAndAdjustSize ();
			SetDefaultWindowPosition ();

			Log.Event ($"Status monitor main window loaded. x={Left},y={Top},w={Width},h={Height}");
			Utils.BringToFront (this);
			// Subscribed here and removed in MainAppWindow_Closing, so the static system event
			// does not keep calling the closed window.
			Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

		}

		private void SystemEvents_UserPreferenceChanged (object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
		{
			if (ThemeHelper.RequiresThemeChange (e.Category))
			{
				CheckTheme ();
			}
		}

		/// <summary>
		/// The stop event makes the poll loop's one-second wait return at once, so the join
		/// normally finishes well within the five-second limit.
		/// </summary>
		void MainAppWindow_Closing (object sender, CancelEventArgs e)
		{
			Log.Event ("Window closing");
			mStopThread.Set ();

			// On timeout, closing continues anyway; the background thread does not block process
			// exit.
			if (mThread.Join (TimeSpan.FromSeconds (5)))
			{
				Log.Event ("Update thread joined");
			}
			else
			{
				Log.Event ("Timeout waiting for Update thread");
			}

			Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

			// Runs after the poll thread is stopped or timed out, so polling normally no longer
			// uses the service.
			mDeviceService.StopAll ();
		}
		#endregion

		#region Service and Mode handling
		bool HasActiveDebugKey ()
		{
			BrLicenseInfo licenseInformation = CppLibs.GetLicenseInformation ();
			return licenseInformation.DeveloperKeyLicensed;
		}

		/// <summary>
		/// determine which display mode is to be used 
		/// </summary>
		void InitializeMode ()
		{
			// Without an active developer key the mode is always Easy, whatever the property
			// holds.
			if (!HasActiveDebugKey ())
			{
				mMode = Mode.Easy;
				return;
			}

			int mode = CppLibs.GetPropertyInteger ("StatusMonitor.DebugMode");
			// Only 0 (Easy) and 1 (Advanced) are defined values; any other stored integer falls
			// back to Easy.
			mMode = Enum.IsDefined (typeof (Mode), mode) ? (Mode)mode : Mode.Easy;
		}

		/// <summary>
		/// Replaces the brush resources by key, so elements that use them as dynamic resources pick
		/// up the new colours.
		/// </summary>
		private void CheckTheme ()
		{
			WindowHelper.SetDarkModeTitleBar (this);

			if (ThemeHelper.IsWindowsDarkMode () == true)
			{
				Resources["WindowBgBrush"] = System.Windows.Media.Brushes.Black;
				Resources["WindowTextBrush"] = System.Windows.Media.Brushes.White;
				Resources["FooterBgBrush"] = new System.Windows.Media.BrushConverter ().ConvertFrom ("#404040");
				Resources["FooterTextBrush"] = System.Windows.Media.Brushes.White;
				Resources["BorderBrush"] = System.Windows.Media.Brushes.DimGray;
			}
			else
			{
				Resources["WindowBgBrush"] = System.Windows.SystemColors.WindowBrush;
				Resources["WindowTextBrush"] = System.Windows.SystemColors.WindowTextBrush;
				Resources["FooterBgBrush"] = System.Windows.SystemColors.ControlBrush;
				Resources["FooterTextBrush"] = System.Windows.SystemColors.ControlTextBrush;
				Resources["BorderBrush"] = System.Windows.SystemColors.GrayTextBrush;
			}
		}

		/// <summary>
		/// Builds one column for each description. The description's Tag is the binding path and
		/// also the header's Tag, and each header click goes to the shared sort group.
		/// </summary>
		private static GridView GenerateColumns (Style headerStyle, SortableGroup group, IEnumerable<ColumnDesc> descs)
		{
			var gridView = new GridView ();

			foreach (var desc in descs)
			{
				var header = new GridViewColumnHeader ();
				header.Content = desc.Header;
				header.Style = headerStyle;

				// A header gets a tooltip only when the description has tooltip text.
				if (desc.ToolTipContent.Length > 0)
				{
					header.ToolTip = new ToolTip { Content = desc.ToolTipContent };
				}

				header.Tag = desc.Tag;
				// The same SortableGroup handler is attached to every header of every grid built
				// with this group, so the VM grids share sorting.
				header.AddHandler (ButtonBase.ClickEvent, new RoutedEventHandler (group.SortOnColumnClicked));

				// The data model is decoupled from the display, so the indirection here with a string is
				// somewhat necessary
				var col = new GridViewColumn
				{
					DisplayMemberBinding = new System.Windows.Data.Binding (desc.Tag)
					{
						// Required to display integers as localized numbers
						FallbackValue = "n/a",
						StringFormat = "{0:n0}",
					},
					Header = header,
				};

				gridView.Columns.Add (col);
			}

			return gridView;
		}

		#endregion

		#region UI Thread Update Code
		//////////////////////////////////////
		// UI Thread Update Code
		void PollThreadLoop ()
		{
			// numPolls decides when detail logging happens; slowUpdateWarnings caps performance
			// warnings within each logging window.
			int numPolls = 0;
			int slowUpdateWarnings = 0;
			// 180,000 / 1000 = 180. Poll 0 logs details, then polls 180, 360 and so on.
			int debugCounter = kPollDebugPeriod / kPollSleepMs;
			try
			{
				for (; ; )
				{
					// Update the rows
					try
					{
						// Set the wpf data collections, so the data they are bound to automatically updates the UI

						bool logDetails = (numPolls % debugCounter == 0);
						// Wall-clock time covers only fetching, processing and queueing the UI
						// work, not the dispatched UI update itself.
						DateTime startWhen = DateTime.Now;
						UpdateGUIContent (logDetails);
						double elapsedMs = DateTime.Now.Subtract (startWhen).TotalMilliseconds;

						if (elapsedMs > kPollPerfMaxMs)
						{
							if (slowUpdateWarnings < kPollPerfWarnings)
							{
								slowUpdateWarnings++;
								Log.Warn ("Performance warning. Update rows took: " + elapsedMs.ToString ());
							}
						}
						else if (logDetails)
						{
							Log.Info ("Performance check. Update rows took: " + elapsedMs.ToString ());
						}

						if (logDetails)
						{
							slowUpdateWarnings = 0;
						}

					}
					catch (Exception e)
					{
						Log.Error ("Exception while updating rows: " + e);
					}

					// The count rises even after a failed update, so the logging schedule stays
					// regular.
					numPolls++;

					// Check if its time to exit.
					// Coded with assumption that WaitOne() wait can take up to kPollSleepMs so that the state of the flag
					// is checked at a regular interval.
					if (mStopThread.WaitOne (kPollSleepMs))
					{
						break;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error ("Uncaught exception in update thread - quitting. Detail: " + e);
			}
			Log.Event ("Finishing update thread");
		}

		/// <summary>
		/// Update the contents of the display
		/// This is executed on a background thread. It should:
		/// 1. Call the API
		/// 2. Show error condition if needed
		/// 3. Calculate new results
		/// 4. Set new results and summary on UI thread for data binding
		/// 
		/// It should not:
		/// a. Update any controls directly.
		/// </summary>
		void UpdateGUIContent (bool logDetails)
		{
			// On polls that are not detail-logging polls, progress messages are passed at level
			// kNone.
			Log.Level logLevel = logDetails ? Log.Level.kNormal : Log.Level.kNone;
			Log.Severity (logLevel, "Update GUI started");
			bool needAppStats = mMode != Mode.Easy;
			bool needVmStats = mMode != Mode.Easy;

			// Easy mode passes false for the VM and app details flags.
			var appStats = mDeviceService.BrGetApplicationStats (true, needVmStats, needAppStats);
			if (appStats == null)
			{
				Log.Severity (logLevel, "Could not fetch application stats from device service");
				return;
			}
			Log.Severity (logLevel, $"GetApplicationStats: VM count: {appStats.VMInfoList.Count}, App count: {appStats.AppInfoList.Count}");

			// Checked again after the fetch, which may be slow, so a close that began meanwhile
			// skips the rest of the update.
			if (mStopThread.WaitOne (0))
			{
				return;
			}

			Log.Severity (logLevel, "Processing VM and App details...");
			bool detailsPane = mMode != Mode.Easy;
			// App details are worked out first because the VM processing takes them as input.
			var nextApps = AppDetail.ProcessAppDetails (appStats.AppInfoList);
			var nextVmsWithApps = VmDetail.ProcessVmDetails (appStats.VMInfoList, nextApps, detailsPane);
			var nextOverallStat = new OverallStat (nextVmsWithApps);
			Log.Severity (logLevel, $"Browser uVMs: {nextOverallStat.mVmsKindBrowser}, Doc uVMs: {nextOverallStat.mVmsKindDocument}, Preview uVMs: {nextOverallStat.mVmsKindPreview}, Total uVMs: {nextOverallStat.mVmsTotal}");

			// Wait for a previous update to complete before beginning any new operations

			if (!mUpdateComplete.WaitOne (0))
			{
				Log.Severity (logLevel, "Aborting Update GUI since previous update is not complete");
				return;
			}

			// Work is queued with BeginInvoke, so the poll thread does not wait for the UI thread.
			// mUpdateComplete is set after the catch, so a failing UI update still lets the next
			// poll proceed.
			Dispatcher.BeginInvoke ((Action)(() =>
			{
				try
				{
					// Multiple separate updates
					mVmDetails.UpdateAll (nextVmsWithApps);
					mAppDetails.UpdateAll (nextApps);
					StatusVMs.Text = $"{Properties.Resources.CountMicroVMs} {nextOverallStat.mVmsKindInUse}";
					StatusDocuments.Text = $"{Properties.Resources.CountDocuments} {nextOverallStat.mVmsKindDocument}";
					StatusPreviews.Text = $"{Properties.Resources.CountPreviews} {nextOverallStat.mVmsKindPreview}";
					StatusWebsites.Text = $"{Properties.Resources.CountWebsites} {nextOverallStat.mVmsKindBrowser}";
					// Once a protected VM has been seen, the protected count stays visible even
					// after the count drops to zero.
					if (nextOverallStat.mVmsKindProtected > 0)
					{
						mSeenProtectedVms = true;
					}
					StatusProtectedVms.Visibility = Helpers.BoolToVisiblity (mSeenProtectedVms);
					StatusProtectedVms.Text = $"{Properties.Resources.CountProtectedVms} {nextOverallStat.mVmsKindProtected}";
					if (mMode != Mode.Easy)
					{
						StatusVMStates.Text = nextOverallStat.VmStateSummary ();
					}
				}
				catch (Exception e)
				{
					Log.Error ("Exception while invoking UI update: " + e);
				}
				mUpdateComplete.Set ();
			}));

			Log.Severity (logLevel, "Update GUI finished");
		}
		#endregion

		#region Command Bindings
		/// <summary>
		/// Wraps an Action as a command that can always run. CanExecuteChanged has empty accessors
		/// because the result never changes.
		/// </summary>
		class CommandForAction : ICommand
		{
			Action mAction;
			public CommandForAction (Action action)
			{
				mAction = action;
			}

			public event EventHandler CanExecuteChanged { add { } remove { } }
			public bool CanExecute (object parameter) { return true; }
			public void Execute (object parameter) { mAction (); }
		}

		/// <summary>
		/// Each call adds another binding to the window, so Ctrl plus the key runs the action from
		/// anywhere in the window.
		/// </summary>
		void BindActionToCtrlPlusKey (Key key, Action action)
		{
			InputBindings.Add (
				new KeyBinding (new CommandForAction (action), new KeyGesture (key, ModifierKeys.Control)));
		}
		#endregion

		#region Vm Context Menu
		void Vm_ContextMenuOpening (object sender, ContextMenuEventArgs e)
		{
			// The context menu does not inherit the panel's DataContext, so the VM is copied
			// across; CreateLavaTrace_Click reads it from the menu.
			if (sender is StackPanel stackPanel && stackPanel.ContextMenu != null)
			{
				stackPanel.ContextMenu.DataContext = stackPanel.DataContext;
			}

			// Hide the context menu if the relevant keys aren't set or LAVA is disabled
			if (!CppLibs.GetPropertyBoolean ("LAVA.Enabled") || !CppLibs.GetPropertyBoolean ("StatusMonitor.AllowLAVATrace"))
			{
				// Marking the event handled stops the context menu from opening unless both
				// properties are true.
				e.Handled = true;
			}
		}

		void CreateLavaTrace_Click (object sender, RoutedEventArgs e)
		{
			// Relies on the DataContext that Vm_ContextMenuOpening copied onto the menu.
			var parent = (sender as MenuItem).Parent as ContextMenu;
			if (parent == null)
			{
				return;
			}

			var vm = parent.DataContext as VmDetail;
			if (vm == null)
			{
				return;
			}

			// The trace request does not wait for a result; only the request is logged.
			int vmId = (int)vm.VmId;

			Log.Event ("User requested trace for " + vmId);

			// Fire and forget request
			mDeviceService.BrCreateLavaTrace (vmId);
		}
		#endregion
	}
}
