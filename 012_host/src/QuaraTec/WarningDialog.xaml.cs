/*
 * Shows a TrayAction in a small window near the primary screen's bottom-right corner, with a
 * headline, a description and up to two buttons. Each button runs its callback and then closes the
 * window. Closing the window any other way runs Cancel, if one is set. PopupClosing lets the
 * Closed handler skip windows a button already closed.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace QuaraTec
{

    /// <summary>
    /// Interaction logic for WarningDialog.xaml
    /// </summary>
    public partial class WarningDialog : Window
    {
        private TrayAction mTrayAction;
        public bool PopupClosing { get; private set; } = false;

        public WarningDialog(TrayAction action)
        {
            // This only subscribes to SourceInitialized, because the native handle needed to
            // remove the icon does not exist yet in the constructor.
            ChangeWindowStyle();

            InitializeComponent();

            ValneMex.Utils.SetWindowFlowDirection(this);

            mTrayAction = action;
            WarningShield.Source = ValneMex.IconHelper.LoadIconBitmapSource(
                    ValneMex.IconHelper.IconType.Report,
                    ValneMex.IconHelper.IconSize.Medium);

            Title = "IXVEVO Sure Click";
            Headline.Text = action.Caption;
            Description.Text = action.Text;
            if (action.Confirm != null)
            {
                Button1.Content = action.ConfirmButtonText;
                Button1.Click += (o, i) => Confirm();
            }
            else
            {
                Button1.Visibility = Visibility.Collapsed;
            }
            if (action.Cancel != null)
            {
                Button2.Content = action.CancelButtonText;
                Button2.Click += (o, i) => Cancel();
                Closed += (o, e) =>
                {
                    if (!PopupClosing)
                        Cancel();
                };
            }
            else
            {
                Button2.Visibility = Visibility.Collapsed;
            }
        }

        private void ChangeWindowStyle()
        {
            SourceInitialized += (object e, EventArgs i) =>
            {
                ValneMex.Utils.RemoveWindowIcon(new WindowInteropHelper(this).Handle);
            };
        }

        private void Confirm()
        {
            mTrayAction.Confirm();
            // This must be set before Close, so the Closed handler sees it and does not call
            // Cancel again after Confirm.
            PopupClosing = true;
            Close();
        }
        private void Cancel()
        {
            mTrayAction.Cancel();
            PopupClosing = true;
            Close();
        }

        /// <summary>
        /// Returns true when the given action matches the one this dialog shows, using the base
        /// type's Matches.
        /// </summary>
        public bool IsShowing(TrayAction trayAction)
        {
            return trayAction.Matches(mTrayAction);
        }

        public void Popup()
        {
            // ActualWidth and ActualHeight are only valid after Show, so the window is first shown
            // off screen and then moved into place.
            var offscreenBottomRight = Tray.GetOffscreenBottomRight();
            this.Left = offscreenBottomRight.X;
            this.Top = offscreenBottomRight.Y;

            this.Show();
            this.WindowState = WindowState.Normal;

            System.Windows.PresentationSource source;
            source = System.Windows.PresentationSource.FromVisual(this);
            if ((source != null) && (source.CompositionTarget != null))
            {
                // TransformFromDevice converts device pixels to WPF units. For example, at 150%
                // scaling a 1920x1080 corner becomes 1280x720.
                System.Windows.Media.Matrix m = source.CompositionTarget.TransformFromDevice;
                System.Windows.Point bottomRight = m.Transform(Tray.GetPrimaryScreenBottomRight());

                // This keeps a 3-unit gap from the right and bottom edges. For example, a 300-wide
                // window with the corner at X 1280 gets Left 977.
                this.Left = bottomRight.X - this.ActualWidth - 3;
                this.Top = bottomRight.Y - this.ActualHeight - 3;
            }

            Activate();
            Topmost = true;
            this.Focus();
        }

    }
}
