/*
 * Asks the user to opt in to cloud upload. On load it records in system config that the prompt was
 * shown. Continue enables CloudUploadEnabled in user config and returns true, while Cancel returns
 * false without touching the setting. The privacy-policy sentence is split into three runs around
 * a hyperlink, and clicking the link opens the page on a background thread.
 */
using ValneMex;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace QuaraTec
{
    public partial class UserOptInDialog : Window
    {
        /// <summary>
        /// Used only by PrivacyPolicy_Click to move the page opening off the UI thread.
        /// </summary>
        Threads mThreads = new Threads();
        public UserOptInDialog()
        {
            ChangeWindowStyle();
            InitializeComponent();

            Utils.SetWindowFlowDirection(this);
            Title = "IXVEVO Wolf Security";
            QuestionIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                System.Drawing.SystemIcons.Question.Handle,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            // Indexes 0 to 2 are read unconditionally, so the helper must return at least three
            // parts: text before the link, the link text, and text after it.
            string[] splitText = Helpers.SplitStringContainingHyperlink(Properties.Resources.OEMPrivacyPolicy);

            OEMPrivacyPolicyPrefix.Text = splitText[0];
            OEMPrivacyPolicyHyperlink.Text = splitText[1];
            OEMPrivacyPolicySuffix.Text = splitText[2];
        }

        private void ChangeWindowStyle()
        {
            // Hide icon (to match other dialogs).
            SourceInitialized += (e, o) =>
            {
                Utils.RemoveWindowIconAndCloseButton(new WindowInteropHelper(this).Handle);
            };
        }

        private void CheckTheme()
        {
            WindowHelper.SetDarkModeTitleBar(this);
            ThemeHelper.SetWindowsDialogStyles(Resources);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckTheme();
            // A failed write is logged and swallowed, so the dialog still shows even if the
            // shown-flag cannot be stored.
            try
            {
                CppLibs.SetProperty("UserOptInShown", true, CppLibs.PropertyType.SystemConfig);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set UserOptInShown: " + ex);
            }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("User choose to opt-in");

            // The write failing does not stop the dialog from returning true. The caller sees an
            // opt-in even when the setting was not saved.
            try
            {
                CppLibs.SetProperty("CloudUploadEnabled", true, CppLibs.PropertyType.UserConfig);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set CloudUploadEnabled: " + ex);
            }

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("User choose NOT to opt-in");
            DialogResult = false;

            Close();
        }

        private void PrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Privacy policy click");
            // Launching the browser can block, so it runs in the background to keep the dialog
            // responsive.
            mThreads.SendToBackgroundThread(() =>
            {
                Helpers.OpenFile("http://privacy.example/us/en/privacy/ww-privacy.html");
            });
        }
    }
}
