/*
 * A reusable popup reminder configured in stages. The constructor sets the icon, heading and text.
 * SetAction, SetClose and SetShowDontRemindAgain optionally add buttons, callbacks and a checkbox.
 * ShowBottomRight themes and places the window. All stored values are only pushed into controls in
 * Window_Loaded, so the setters must run before the window loads. A one-shot five-minute timer
 * closes the popup if it is left alone. Every close path disposes the timer and hands the checkbox
 * state to the close callback.
 */
using ValneMex;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading;

namespace QuaraTec
{
    public partial class ReminderDialog : Window
    {
        protected string mIconName;
        protected string mHeading;
        protected string mDescriptionText;
        /// <summary>
        /// An empty label is the signal to hide the button, so a button whose setter is never
        /// called stays collapsed.
        /// </summary>
        protected string mActionButtonText = "";
        protected string mCloseButtonText = "";
        protected bool mShowDontRemindAgain = false;

        private Timer mCloseDialogTimer;

        public delegate void OnReminderClick();
        /// <summary>
        /// Receives the checkbox's bool? directly. It is null-unaware of which button, or the
        /// timer, caused the close.
        /// </summary>
        public delegate void OnReminderClose(bool? dontRemindAgain);
        protected OnReminderClick mOnReminderClick;
        protected OnReminderClose mOnReminderClose;

        public ReminderDialog(string iconName, string heading, string descriptionText)
        {
            mIconName = iconName;
            mHeading = heading;
            mDescriptionText = descriptionText;

            InitializeComponent();

            Utils.SetWindowFlowDirection(this);
        }

        public void SetAction(string actionButtonText, OnReminderClick onReminderClick)
        {
            mActionButtonText = actionButtonText;
            mOnReminderClick = onReminderClick;
        }

        public void SetClose(string closeButtonText, OnReminderClose onReminderClose)
        {
            mCloseButtonText = closeButtonText;
            mOnReminderClose = onReminderClose;
        }

        public void SetShowDontRemindAgain()
        {
            mShowDontRemindAgain = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The name is made app-relative. For example, "Images/LogoWolfSecurity.png" becomes
            // "/Images/LogoWolfSecurity.png", resolved against the application's resources.
            ProductIcon.Source = new BitmapImage(new Uri("/" + mIconName, UriKind.Relative));
            Utils.FixImageResolution(ProductIcon, this);

            Heading.Text = mHeading;
            Description.Text = mDescriptionText;
            
            ActionButton.Content = mActionButtonText;
            ActionButton.Visibility = Helpers.BoolToVisiblity(mActionButtonText != "");

            CloseButton.Content = mCloseButtonText;
            CloseButton.Visibility = Helpers.BoolToVisiblity(mCloseButtonText != "");

            DontRemindAgain.Visibility = mShowDontRemindAgain ? Visibility.Visible : Visibility.Collapsed;

            // 300000 ms is five minutes. A period of Timeout.Infinite makes the timer fire only
            // once.
            mCloseDialogTimer = new Timer(OnCloseTimer, null, 300000, Timeout.Infinite);

            // BeginInvoke queues corner rounding to run after the current Loaded handling
            // finishes, rather than inside it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowHelper.SetRoundedCorners(this);
            }));
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // The timer only exists once Loaded has run. Disposing it here cancels the pending
            // auto-close, and nulling it avoids a second dispose.
            if (mCloseDialogTimer != null)
            {
                mCloseDialogTimer.Dispose();
                mCloseDialogTimer = null;
            }

            if (mOnReminderClose != null)
            {
                // Runs for every way the window closes, including the action button and the timer.
                mOnReminderClose(DontRemindAgain.IsChecked);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Close must be marshaled to the UI thread through the
        /// window's dispatcher.
        /// </summary>
        public void OnCloseTimer(object o)
        {
            Log.Debug("Reminder maximum allowed duration has been reached");

            Threads threads = new Threads();
            threads.Init(ProductIcon.Dispatcher);
            threads.InvokeOnUIThread(() =>
            {
                Close();
            });
        }

        private void CheckTheme()
        {
            ThemeHelper.SetCustomDialogStyles(Resources);
        }

        public void ShowBottomRight()
        {
            CheckTheme();
            Tray.ShowWindowBottomRight(this, 16);
        }

        public void ClosePopup()
        {
            Close();
        }

        /// <summary>
        /// The click callback runs before Close. After an action click, Window_Closed then also
        /// runs the close callback, so both callbacks fire.
        /// </summary>
        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            if (mOnReminderClick != null)
            {
                mOnReminderClick();
            }

            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    class WolfSecurityReminderDialog : ReminderDialog
    {
        /// <summary>
        /// Fixes the logo and uses the suite name as the heading, leaving only the description to
        /// the caller.
        /// </summary>
        public WolfSecurityReminderDialog(string descriptionText) :
            base("Images/LogoWolfSecurity.png", Utils.SuiteName(), descriptionText)
        {
        }
    }
}
