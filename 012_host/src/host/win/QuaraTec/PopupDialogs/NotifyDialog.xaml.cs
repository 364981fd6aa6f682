using ValneMex;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using WinForms = System.Windows.Forms;

namespace QuaraTec
{
    public partial class NotifyDialog : Window
    {
        public delegate void OnNotifyClick();
        public delegate void OnNotifyClose(bool? dontShowAgain);
        string mIconName;
        string mHeadingText;
        string mDescriptionText;
        bool mShowDontNotifyAgain;
        System.Threading.Timer mCloseDialogTimer;
        OnNotifyClose mOnNotifyClose;
        OnNotifyClick mOnNotifyClick;

        /// <summary>
        /// onNotifyClick may be null, and then clicking the window neither calls anything nor
        /// closes it. onNotifyClose may also be null.
        /// </summary>
        public NotifyDialog(string iconName, string headingText, string descriptionText, bool showDontNotifyAgain, OnNotifyClick onNotifyClick, OnNotifyClose onNotifyClose)
        {
            mIconName = iconName;
            mHeadingText = headingText;
            mDescriptionText = descriptionText;
            mShowDontNotifyAgain = showDontNotifyAgain;
            mOnNotifyClick = onNotifyClick;
            mOnNotifyClose = onNotifyClose;
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);
        }

        private void CheckTheme()
        {
            ThemeHelper.SetCustomDialogStyles(Resources);
        }

        // The timing of the delay between calling ShowDialog and actually showing the dialog
        // sometimes causes the app to crash (I suspect
        // because we haven't finished setting up the ResourceDictionary, and we can't delay it 
        // because it's in the implementation of 'InitializeComponent').

        private void ShowNotification(bool modal)
        {
            // Must come before positioning, because the styles change the window size.
            CheckTheme();

            // Move it to the bottom right (note: we need to do this after adding the dictionary, which changes theheight/width)
            Tray.ShowWindowBottomRight(this, 16);

            // Hide it, so that we can optionally show it modally
            Hide();

            // WPF's ShowDialog throws on a window that is already visible, hence the Hide above.
            if (modal) 
            {
                // Blocks the caller until the window closes.
                ShowDialog();
            }
            else 
            {
                Show(); 
            }
        }

        public void ShowBottomRight()
        {
            ShowNotification(false);
        }

        public void ShowDialogBottomRight()
        {
            ShowNotification(true);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Showing notification dialog with description: " + mDescriptionText);

            Heading.Text = mHeadingText;
            Description.Text = mDescriptionText;

            if (mShowDontNotifyAgain)
                DontNotifyAgain.Visibility = Visibility.Visible;
            else
                DontNotifyAgain.Visibility = Visibility.Collapsed;

            // Timer to dismiss dialog after timeout
            ProductIcon.Source = new BitmapImage(new Uri("/" + mIconName, UriKind.Relative));
            Utils.FixImageResolution(ProductIcon, this);
            // Fires once after 10 seconds, since the period is Timeout.Infinite.
            mCloseDialogTimer = new Timer(OnCloseTimer, null, 10000, Timeout.Infinite);

            // Set rounded corners after rendering is complete
            Dispatcher.BeginInvoke((Action)(() =>
            {
                WindowHelper.SetRoundedCorners(this);
            }));
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mOnNotifyClick != null)
            {
                mOnNotifyClick();
                Close();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (mOnNotifyClose != null) 
            {
                // Runs for every way of closing (button, click or timeout), passing the checkbox
                // state as a nullable bool.
                mOnNotifyClose(DontNotifyAgain.IsChecked);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Implementation of the timer callback
        /// </summary>
        public void OnCloseTimer(object o)
        {
            Threads threads = new Threads();
            threads.Init(ProductIcon.Dispatcher);
            threads.InvokeOnUIThread(() => Close()); // Need the dispatch as this is on another thread
        }

    }
}
