/*
 * Shows a welcome dialog with no icon or close button, whose description is split around a
 * hyperlink. On load it sets the title, logo and theme, then records one of two system
 * configuration properties depending on activation. OK closes the dialog, and the license link
 * opens the EULA on a background thread.
 */
using ValneMex;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace QuaraTec
{
    public partial class WelcomeDialog : Window
    {
        Threads mThreads = new Threads();

        public WelcomeDialog()
        {
            // The icon and close button are removed only once SourceInitialized fires, because the
            // native window handle does not exist before then.
            ChangeWindowStyle();
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);
            // Indexes 0 to 2 are read: the text before the hyperlink, the link text, and the text
            // after it.
            string[] segments = Helpers.SplitStringContainingHyperlink(Properties.Resources.WelcomeDialog_Description);
            DescriptionPrefix.Text = segments[0];
            DescriptionHyperlink.Text = segments[1];
            DescriptionSuffix.Text = segments[2];
        }

        private void ChangeWindowStyle()
        {
            SourceInitialized += (sender, EventArgs) =>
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
            Title = "Example Shield";
            ProductIcon.Source = new BitmapImage(new Uri("/Images/LogoWolfSecurity.png", UriKind.Relative));
            Utils.FixImageResolution(ProductIcon, this);
            CheckTheme();
            try
            {
                // An activated product turns the welcome message off. Otherwise only the fact that
                // it was shown is recorded. Any exception is logged and the dialog continues.
                bool isActivated = CppLibs.IsProductActivated();
                if (isActivated)
                {
                    // Product is activated
                    CppLibs.SetProperty("UserInteraction.ShowEulaWelcomeMessage", false, CppLibs.PropertyType.SystemConfig);
                }
                else
                {
                    // Product is not activated
                    CppLibs.SetProperty("UserInteraction.EulaWelcomeMessageShown", true, CppLibs.PropertyType.SystemConfig);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to remember that EULA has been shown: " + ex);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("OK clicked");
            Close();
        }

        private void ViewLicense_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("License terms clicked");
            // Sent to a background thread, so opening the EULA does not hold up the dialog's UI
            // thread.
            mThreads.SendToBackgroundThread(() =>
            {
                Utils.OpenEula();
            });
        }
    }
}
