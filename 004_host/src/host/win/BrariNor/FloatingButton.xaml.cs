using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using BrariNorLib;
using Drawing = System.Drawing;

namespace BrariNor
{
    using ValneMex;
    using static ValneMex.DiagnosticsHelpers;

    internal partial class FloatingButton : Window
    {
        public uint AppId { get; private set; }

        public FloatingButton(IntPtr owner, uint appid)
        {
            InitializeComponent();
            this.menuPopup.CustomPopupPlacementCallback = this.menuPopup_CustomPlacementCallback;

            this.mOwner = owner;
            this.AppId = appid;

            this.mCenterPointAnimationStoryboard = (Storyboard)this.Resources["centerPointAnimationStoryboard"];
            // The first PointAnimation in the storyboard gets its From and To set on every drag.
            this.mCenterPointAnimation = this.mCenterPointAnimationStoryboard.Children.OfType<PointAnimation>().First();
            this.mCenterPointAnimation.Completed += this.centerPointAnimation_Completed;

            // Only reads the saved dock. The window is first placed in ShowButton.
            LoadPosition();
        }

        /// <summary>
        /// Records the owner bounds and the touching edges, then places the button relative to
        /// them. The first call creates the HWND and sets its owner.
        /// </summary>
        public void ShowButton(Rect ownerFrameBounds, BrariNorLib.Edges touchingEdges)
        {
            LogWithAppId.Verbose(AppId, $"ShowButton({ownerFrameBounds}, {touchingEdges})");
            if (this.mInteropHelper == null)
            {
                // The HWND is created before Show so the owner and the Z-order call have a handle.
                // An owned window always stays above its owner.
                this.mInteropHelper = new WindowInteropHelper(this);
                this.mInteropHelper.EnsureHandle();
                this.mInteropHelper.Owner = mOwner;
            }
            this.mOwnerFrameBounds = ownerFrameBounds;
            this.mTouchingEdges = touchingEdges;

            // place our parent window right below us in the Z order
            User32.SetWindowPos(this.mOwner, this.mInteropHelper.Handle, 0, 0, 0, 0, (uint)(User32.SWP.NOACTIVATE | User32.SWP.NOMOVE | User32.SWP.NOSIZE));

            MoveToDesiredCenter();
            Show();
        }

        public void HideButton()
        {
            // Hiding is ignored while the dock animation runs. centerPointAnimation_Completed
            // clears mAnimating.
            if (!this.mAnimating)
            {
                LogWithAppId.Verbose(AppId, "HideButton()");
                // Clearing Center makes the next MoveToDesiredCenter raise OnCenterChanged even
                // when the point is unchanged, since the callback runs only on a change.
                Center = null;
                Hide();
            }
        }

        // Post a message to our parent window to close us.
        public static void RequestDestroy(IntPtr owner)
        {
            // The message is posted, not sent, so this returns before the owner acts.
            // kDestroyButtonID travels as the WM_COMMAND id.
            User32.PostMessageW(owner, WindowMessages.WM_COMMAND, (UIntPtr)FloatingButton.kDestroyButtonID, IntPtr.Zero);
        }

        public void RequestDestroy()
        {
            RequestDestroy(mOwner);
        }

        /// <summary>
        /// Identifies the Center dependency property
        /// </summary>
        public static readonly DependencyProperty sCenterProperty = DependencyProperty.Register(
            name: "Center",                                 // name of the dependency property
            propertyType: typeof(Point?),                   // type of the value it will store
            ownerType: typeof(FloatingButton),              // the class that is regsitering the property, i.e. the class that wants to have this property
            typeMetadata: new PropertyMetadata(
                defaultValue: null,                         // default value of this property for all new instances of FloatingButton
                propertyChangedCallback: FloatingButton.OnCenterChanged));    // callback to call, when the value of Center property changes for some instance of FloatingButton class

        /// <summary>
        /// Gets or sets the <see cref="Center"/> property. This dependency property
        /// indicates the center of our programatically movable Window.
        /// </summary>
        public Point? Center
        {
            get { return (Point?)GetValue(FloatingButton.sCenterProperty); }
            set { SetValue(FloatingButton.sCenterProperty, value); }
        }

        /// <summary>
        /// The desired position for our button, which should relate to the
        /// desired position of the button relative to the top level window
        /// we're supposed to adhere to.
        /// </summary>
        public Point DesiredCenter
        {
            get
            {
                double centerX, centerY;

                // Helper function for calculating how much mass we center at <edge> of ourselves
                Func<BrariNorLib.Edges, double, double> buttonOffsetFromDockedEdge = (edge, dimension) =>
                {
                    // A touched edge puts the center a quarter of the button size inside the area.
                    // Otherwise the center sits on the edge itself. Example: Left 100, Width 40
                    // and docked left gives X 110 when touching and X 100 when not.
                    return ((this.mTouchingEdges & edge) != 0) ? dimension * 0.25 : 0.0;
                };

                // For a corner both axes take an edge branch, so mOwnerOffsetRatio is not read.
                if ((mDockedEdges & Edges.EdgesLeft) != 0)
                {
                    // we want to hug the left edge
                    centerX = mOwnerFrameBounds.Left + buttonOffsetFromDockedEdge(Edges.EdgesLeft, Width);
                }
                else if ((mDockedEdges & Edges.EdgesRight) != 0)
                {
                    // we want to hug the right edge
                    centerX = mOwnerFrameBounds.Right - buttonOffsetFromDockedEdge(Edges.EdgesRight, Width);
                }
                else
                {
                    // we want to hug no edges: we'll just maintain our X ratio within our parent window
                    centerX = mOwnerFrameBounds.Left + mOwnerOffsetRatio * mOwnerFrameBounds.Width;
                }

                if ((mDockedEdges & Edges.EdgesTop) != 0)
                {
                    // we want to hug the top edge
                    centerY = mOwnerFrameBounds.Top + buttonOffsetFromDockedEdge(Edges.EdgesTop, Height);
                }
                else if ((mDockedEdges & Edges.EdgesBottom) != 0)
                {
                    // we want to hug the bottom edge
                    centerY = mOwnerFrameBounds.Bottom - buttonOffsetFromDockedEdge(Edges.EdgesBottom, Height);
                }
                else
                {
                    // we want to hug no edges: we'll just maintain our Y ratio within our parent window
                    centerY = mOwnerFrameBounds.Top + mOwnerOffsetRatio * mOwnerFrameBounds.Height;
                }

                return new Point(centerX, centerY);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MoveToDesiredCenter();

            LogWithAppId.Verbose(AppId, $"HWND 0x{mInteropHelper.Handle.ToInt64():X}, owner HWND 0x{mOwner.ToInt64():X}" +
                $", at ({this.Left}, {this.Top}), {this.Width}x{this.Height}");

            // Repeats the Z-order step of ShowButton now that the window is loaded.
            User32.SetWindowPos(this.mOwner, this.mInteropHelper.Handle, 0, 0, 0, 0, (uint)(User32.SWP.NOACTIVATE | User32.SWP.NOMOVE | User32.SWP.NOSIZE));

            // Taken once loaded, from the XAML size. Hover adds 1 and press adds 2, so 32x32 idle
            // gives 33x33 and 34x34.
            this.mButtonImageSizeIdle = new Size(this.buttonImage.Width, this.buttonImage.Height);
            this.mButtonImageSizeMouseOver = new Size(this.mButtonImageSizeIdle.Width + 1, this.mButtonImageSizeIdle.Height + 1);
            this.mButtonImageSizeMouseDown = new Size(this.mButtonImageSizeMouseOver.Width + 1, this.mButtonImageSizeMouseOver.Height + 1);

            // Subscribing first lets a change raised by the refresh reach
            // MenuPopupModel_PropertyChanged.
            this.menuPopup.Model.PropertyChanged += MenuPopupModel_PropertyChanged;
            this.menuPopup.Model.RefreshLicenseAndCloudRegistrationState();

            UpdateButtonImageStyle();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Set by menuPopup_Closed when the user switched away with the menu open. On
            // reactivation the owner gets the foreground back, once.
            if (this.mUserSwitchedApplications)
            {
                User32.SetForegroundWindow(mOwner);
                this.mUserSwitchedApplications = false;
            }
        }

        private void buttonImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetButtonImageSize(this.mButtonImageSizeMouseDown);
            this.mMouseLeftButtonDownLocation = e.GetPosition(this);
        }

        private void buttonImage_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && this.mMouseLeftButtonDownLocation.HasValue
                && e.GetPosition(this) != this.mMouseLeftButtonDownLocation.Value)
            {
                // Clearing the press location marks this gesture as a drag, so the following
                // button-up does not open the menu.
                this.mMouseLeftButtonDownLocation = null;

                // DragMove returns only after the mouse button is released, so the code below sees
                // the final dragged position. The foreground call is queued so that it runs after
                // this handler returns.
                this.DragMove();
                this.Dispatcher.BeginInvoke(new Action(() => User32.SetForegroundWindow(mOwner)));

                // Get our location - and calculate the mass center of the button - in screen coordinates
                User32.RECT nativeRc;
                User32.GetWindowRect(this.mInteropHelper.Handle, out nativeRc);
                var oldDesiredCenter = new Point(nativeRc.left + Width / 2.0, nativeRc.top + Height / 2.0);

                // We want to find out which edge we are closest to.  But we want to keep our mass center
                // at least 1 pixel within the boundary of <mOwnerFrameBounds>.  If we hugged an edge then
                // no matter how much we moved along it, we'd still be measured as 0 pixels away from it,
                // and so we prevent such a possibility.
                var measuredCenter = oldDesiredCenter;
                measuredCenter.X = Math.Max(this.mOwnerFrameBounds.Left,
                                            Math.Min(this.mOwnerFrameBounds.Right - 1, measuredCenter.X));
                measuredCenter.Y = Math.Max(this.mOwnerFrameBounds.Top,
                                            Math.Min(this.mOwnerFrameBounds.Bottom - 1, measuredCenter.Y));

                var edgeDistances = new[] {
                    new { Edge = BrariNorLib.Edges.EdgesLeft, Distance = measuredCenter.X - this.mOwnerFrameBounds.Left },
                    new { Edge = BrariNorLib.Edges.EdgesTop, Distance = measuredCenter.Y - this.mOwnerFrameBounds.Top },
                    new { Edge = BrariNorLib.Edges.EdgesRight, Distance = this.mOwnerFrameBounds.Right - 1 - measuredCenter.X },
                    new { Edge = BrariNorLib.Edges.EdgesBottom, Distance = this.mOwnerFrameBounds.Bottom - 1 - measuredCenter.Y }
                }.OrderBy(d => d.Distance);

                // If the two nearest edges are both touching us, we'll dock to both
                var closestEdge = edgeDistances.First();
                var secondClosestEdge = edgeDistances.Skip(1).First();
                // The list is sorted, so a zero second distance means the first is zero too and
                // the center sits in a corner.
                if (secondClosestEdge.Distance == 0)
                {
                    // we don't keep track of top-left, etc, we use a simple left, right, top bottom system
                    this.mDockedEdges = closestEdge.Edge | secondClosestEdge.Edge;
                    this.mOwnerOffsetRatio = 0.0;
                }
                else
                {
                    this.mDockedEdges = closestEdge.Edge;
                    // The ratio runs along the docked edge: Y for left or right, X for top or
                    // bottom. Example: Top 0, Height 600 and a measured Y of 150 on the left edge
                    // give 0.25.
                    this.mOwnerOffsetRatio = (this.mDockedEdges == Edges.EdgesLeft || this.mDockedEdges == Edges.EdgesRight) ?
                        (measuredCenter.Y - this.mOwnerFrameBounds.Top) / this.mOwnerFrameBounds.Height :
                        (measuredCenter.X - this.mOwnerFrameBounds.Left) / this.mOwnerFrameBounds.Width;
                }

                SavePosition();

                UpdateButtonImageStyle();

                // Start an animation that should move us from <oldDesiredCenter> to the best place we've found
                this.mCenterPointAnimation.From = oldDesiredCenter;
                this.mCenterPointAnimation.To = DesiredCenter;

                LogWithAppId.Verbose(AppId, $"Docked to {mDockedEdges} at {mOwnerOffsetRatio}." +
                    $" Animating from {this.mCenterPointAnimation.From} to {this.mCenterPointAnimation.To}.");

                // Stop and Seek reset any animation left from an earlier drag before starting
                // again. Begin is made controllable by its last argument, which Stop(this) here
                // and in centerPointAnimation_Completed needs.
                this.mCenterPointAnimationStoryboard.Stop(this);
                this.mCenterPointAnimationStoryboard.Seek(System.TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                this.mCenterPointAnimationStoryboard.Begin(this, HandoffBehavior.SnapshotAndReplace, true);

                // Blocks HideButton until the animation completes.
                this.mAnimating = true;
            }
        }

        private void buttonImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetButtonImageSize(this.mButtonImageSizeMouseOver);

            // Still set only when the press did not turn into a drag. A click while the menu is
            // already open leaves it open.
            if (this.mMouseLeftButtonDownLocation != null)
            {
                if (!this.menuPopup.IsOpen)
                {
                    LogWithAppId.Verbose(AppId, "Button clicked - opening menuPopup");
                    DeviceService.ReportSecureViewButtonInteraction(Interaction.ButtonClick);
                    this.menuPopup.IsOpen = true;
                }

                this.mMouseLeftButtonDownLocation = null;
            }
        }

        private CustomPopupPlacement[] menuPopup_CustomPlacementCallback(
            Size popupSize, Size targetSize, Point offset)
        {
            // Each array lists the preferred placement first and the fallback second. Side
            // placements center the popup vertically: a target height of 40 and a popup height of
            // 200 give Y -80.
            if ((mDockedEdges & (Edges.EdgesLeft | Edges.EdgesRight)) != 0) {
                CustomPopupPlacement leftSidePlacement = new CustomPopupPlacement(
                    new Point(-popupSize.Width, (targetSize.Height - popupSize.Height) / 2),
                    PopupPrimaryAxis.Horizontal);
                CustomPopupPlacement rightSidePlacement = new CustomPopupPlacement(
                    new Point(targetSize.Width, (targetSize.Height - popupSize.Height) / 2),
                    PopupPrimaryAxis.Horizontal);

                if ((mDockedEdges & Edges.EdgesLeft) != 0)
                    return new[] { leftSidePlacement, rightSidePlacement };
                return new[] { rightSidePlacement, leftSidePlacement };
            }

            CustomPopupPlacement topPlacement = new CustomPopupPlacement(
                new Point((targetSize.Width - popupSize.Width) / 2, -popupSize.Height),
                PopupPrimaryAxis.Vertical);
            CustomPopupPlacement bottomPlacement = new CustomPopupPlacement(
                new Point((targetSize.Width - popupSize.Width) / 2, targetSize.Height),
                PopupPrimaryAxis.Vertical);

            // Anything not docked to the top, bottom included, tries the placement below the
            // button first.
            if ((mDockedEdges & Edges.EdgesTop) != 0)
                return new[] { topPlacement, bottomPlacement };
            return new[] { bottomPlacement, topPlacement };
        }

        private void buttonImage_MouseEnter(object sender, MouseEventArgs e)
        {
            SetButtonImageSize(this.mButtonImageSizeMouseOver);
        }

        private void buttonImage_MouseLeave(object sender, MouseEventArgs e)
        {
            SetButtonImageSize(this.mButtonImageSizeIdle);
        }

        private void menuPopup_Closed(object sender, EventArgs e)
        {
            if (this.IsActive) {
                User32.SetForegroundWindow(mOwner); // from <https://social.msdn.microsoft.com/Forums/vstudio/en-US/42283fed-c8af-4f4e-afd4-5cf25802942d/how-do-you-avoid-focus-stealing-from-a-message-only-application-when-creating-a-wpf-window?forum=windowswpfdevelopment>
            }
            else {
                // User used ALT+TAB or WIN+TAB to switch to another application (rather than just clicking elsewhere). In this case,
                // let another app become foreground. When the user later brings us back to foreground, force bringing
                // the parent back to foreground. Otherwise, calling SetForegroundWindow in menuPopup_Closed brings us back to
                // foreground which is not what they expect.
                mUserSwitchedApplications = true;
            }
        }

        private void menuPopup_TrustFileClick(object sender, EventArgs e)
        {
            // Posted like RequestDestroy, with kTrustFileID as the command id.
            User32.PostMessageW(mOwner, WindowMessages.WM_COMMAND, (UIntPtr)kTrustFileID, IntPtr.Zero);
        }

        private void menuPopup_HideClick(object sender, EventArgs e)
        {
            LogWithAppId.Info(AppId, "User asked to hide the button");
            // Queued so the popup's click handling finishes before the modal dialog starts. The
            // dialog is owned by the owner HWND, and the setting is written on the thread pool so
            // the UI thread does not wait on it. A null ShowDialog result counts as cancel.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var dlg = new ConfirmHideDialog();
                var hiddenButtonHelper = new WindowInteropHelper(dlg);
                hiddenButtonHelper.Owner = mOwner;
                if (dlg.ShowDialog().GetValueOrDefault())
                    Task.Run(() => CppLibs.SetProperty("Untrusted.UserWantsSecureViewButton", false, CppLibs.PropertyType.Client));
            }));
        }

        private static void OnCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Center is in physical screen pixels while Width and Height are device-independent
            // units, so the half size is scaled by the DPI of the monitor under the center.
            // Example: Width 40 on a 144 DPI monitor gives a ratio of 1.5 and a half width of 30
            // pixels. A null Center, as set by HideButton, moves nothing.
            if (e.NewValue is Point center)
            {
                // Get the DPI of the monitor the center point of the button is on
                if (Shcore.GetDpiForMonitor(User32.MonitorFromPoint(new User32.POINT() { x = checked((int)center.X), y = checked((int)center.Y) }, User32.MONITOR_DEFAULTTONEAREST), Shcore.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY) != 0)
                {
                    // If the DPI query fails the size is taken as 100 percent scaling. Only the X
                    // DPI is used, for both axes.
                    dpiX = 96;
                }

                // mInteropHelper is created in ShowButton, so Center must not get a point before
                // the first ShowButton. Coordinates outside the int range make the checked casts
                // throw OverflowException.
                var self = (FloatingButton)d;
                double dpiRatio = dpiX / 96.0;
                double halfButtonPhysicalWidth = (self.Width / 2) * dpiRatio;
                double halfButtonPhysicalHeight = (self.Height / 2) * dpiRatio;

                // SWP_NOSIZE: ignore new width & height - let window respect its own size when DPI changes
                // SWP_NOACTIVATE: do not activate
                // SWP_NOOWNERZORDER: do not change the owner's position in the Z order
                User32.SetWindowPos(self.mInteropHelper.Handle, IntPtr.Zero,
                                    checked((int)Math.Round(center.X - halfButtonPhysicalWidth)),
                                    checked((int)Math.Round(center.Y - halfButtonPhysicalHeight)), 0, 0,
                                    (uint)(User32.SWP.NOZORDER | User32.SWP.NOACTIVATE | User32.SWP.NOSIZE | User32.SWP.NOOWNERZORDER));
            }
        }

        private void centerPointAnimation_Completed(object sender, EventArgs e)
        {
            this.mCenterPointAnimationStoryboard.Stop(this);
            this.mAnimating = false;
            // Recomputes DesiredCenter from the current owner bounds instead of keeping the
            // animation's end point.
            MoveToDesiredCenter();
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name for the log line.
        /// </summary>
        private void MoveToDesiredCenter([CallerMemberName] string caller = "")
        {
            Point pt = this.DesiredCenter;
            LogWithAppId.Verbose(AppId, $"{caller} setting Center to {pt}");
            this.Center = pt;
        }

        private void SetButtonImageSize(Size size)
        {
            this.buttonImage.Width = size.Width;
            this.buttonImage.Height = size.Height;
        }

        private void UpdateButtonImageStyle()
        {
            // The alert styles apply only during the grace period and only while the renew panel
            // is shown.
            if (menuPopup.Model.LicenseState != LicenseStates.InGracePeriod || !menuPopup.Model.ShowLicenseRenewPanel)
                this.buttonImage.Style = (Style)this.FindResource("ButtonImageStyleNormal");
            else if ((this.mDockedEdges & Edges.EdgesLeft) != 0)
                this.buttonImage.Style = (Style)this.FindResource((mDockedEdges & Edges.EdgesBottom) != 0 ? "ButtonImageStyleAlertTopRight" : "ButtonImageStyleAlertBottomRight");
            else if ((this.mDockedEdges & Edges.EdgesRight) != 0)
                this.buttonImage.Style = (Style)this.FindResource((mDockedEdges & Edges.EdgesBottom) != 0 ? "ButtonImageStyleAlertTopLeft" : "ButtonImageStyleAlertBottomLeft");
            else
                this.buttonImage.Style = (Style)this.FindResource((mDockedEdges & Edges.EdgesBottom) != 0 ? "ButtonImageStyleAlertTopRight" : "ButtonImageStyleAlertBottomRight");
        }

        private void MenuPopupModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other model properties do not affect the image style.
            if (e.PropertyName == nameof(menuPopup.Model.LicenseState) ||
                e.PropertyName == nameof(menuPopup.Model.ShowLicenseRenewPanel))
            {
                UpdateButtonImageStyle();
            }
        }

        /**
         * Loads the position of the button (edge it is docked to and the ratio on that edge).
         */
        private void LoadPosition()
        {
            int position = CppLibs.GetPropertyInteger("Untrusted.SecureViewButtonPosition");
            // Bits 16 to 19 hold the edges and the low 16 bits hold the ratio, matching
            // SavePosition.
            var dockedEdges = (BrariNorLib.Edges)((position >> 16) & 0xf);

            // Dock to the right edge if no position was saved
            if (dockedEdges == 0)
            {
                this.mDockedEdges = Edges.EdgesRight;
                // Two thirds down the right edge. With Top 0 and Height 600 the center lands at Y
                // 400.
                this.mOwnerOffsetRatio = 2.0 / 3;
            }
            else
            {
                this.mDockedEdges = dockedEdges;
                this.mOwnerOffsetRatio = (position & 0xffff) / (double)0xffff;
            }
        }

        /**
         * Saves the position of the button (edge it is docked to) and the ratio on that edge.
         */
        private void SavePosition()
        {
            // Packs the dock edges shifted left by 16 over the ratio scaled to 0..0xffff and
            // truncated. Example: ratio 0.5 stores 32767 in the low 16 bits, which LoadPosition
            // reads back as about 0.49999. Ratios set in this class stay within 0 to 1, so the
            // checked cast stays in range.
            var position = ((int)this.mDockedEdges << 16) | checked((int)(this.mOwnerOffsetRatio * 0xffff));
            CppLibs.SetProperty("Untrusted.SecureViewButtonPosition", position, CppLibs.PropertyType.Client);
        }

        private const uint kTrustFileID = 401;
        private const uint kDestroyButtonID = 402;

        private WindowInteropHelper mInteropHelper;
        private readonly IntPtr mOwner;
        private readonly Storyboard mCenterPointAnimationStoryboard;
        private readonly PointAnimation mCenterPointAnimation;
        private bool mAnimating;

        /// <summary>
        /// The edges of <mOwner> that I'm being "docked" to.  Combines Edges values.
        /// </summary>
        /// 
        /// When docking to a "corner", we have two bits set.
        private Edges mDockedEdges;

        /// <summary>
        /// The ratio between 0 and 1 which says where along the free edge that I
        /// should be positioned.  Meaningless when being docked to a corner.
        /// </summary>
        private double mOwnerOffsetRatio;

        /// <summary>
        /// The UI area (of the corresponding parent app) where I can move around.
        /// Virtually the frame (window area without shadows) minus the various stuff
        /// written on it (e.g., navigation bar).
        /// </summary>
        private Rect mOwnerFrameBounds;

        /// <summary>
        /// The edges of the corresponding parent app that are touching me.  When I'm docked
        /// to such an edge, my center is kept a quarter of my size inside the area.
        /// </summary>
        private Edges mTouchingEdges;

        /// <summary>
        /// The point where the left mouse button was pressed when over the icon
        /// regardless of the positioin of the mouse when the button was released.
        /// Null if the button was not pressed to start with.
        /// Used to decide whether or not to expand the menu.
        /// </summary>
        private Point? mMouseLeftButtonDownLocation;

        /// <summary>
        /// How big the button image ought to be in the default non-mouse over state.
        /// </summary>
        private Size mButtonImageSizeIdle;

        /// <summary>
        /// How big the button image ought to be in the mouse over state.
        /// </summary>
        private Size mButtonImageSizeMouseOver;

        /// <summary>
        /// How big the button image ought to be in the mouse down state.
        /// </summary>
        private Size mButtonImageSizeMouseDown;

        /// <summary>
        /// Whether the user switched to another application while the menu was open
        /// and this button was not activated again yet.
        /// </summary>
        private bool mUserSwitchedApplications = false;
    }
}
