using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ValneMex.Controls
{
    /// <summary>
    /// When using the upgrader, use this dialog to show a confirmation after the user clicks Reject.
    /// When using InstallEula.exe, use ConfirmRejectEulaInstallationDialog instead (special text for InstallEula.exe)
    /// </summary>
    public partial class ConfirmRejectEulaDialog : Window
    {
        /// <summary>
        /// Null until a button is pressed, and stays null if the window closes any other way; true
        /// means Accept, false means Reject.
        /// </summary>
        public bool? AcceptedNotRejected { get; private set; }

        private Threads mThreads = new Threads();


        public ConfirmRejectEulaDialog()
        {
            ChangeWindowStyle();
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);

            // Set hyperlinked text
            string[] legalTextSplit = Helpers.SplitStringContainingHyperlink(Properties.Resources.SureSenseUpgradeEula_ConfirmReject_Description);
            // The resource text must contain a hyperlink so the split yields at least three parts
            // (prefix, link, suffix); fewer parts throws here.
            DescriptionPrefix.Text = legalTextSplit[0];
            DescriptionHyperlink.Text = legalTextSplit[1];
            DescriptionSuffix.Text = legalTextSplit[2];
        }

        private void ChangeWindowStyle()
        {
            // Call SetWindowStyles when constructing, when loaded didn't work (Win32 calls fail)
            SourceInitialized += (a, b) =>
            {
                // The window handle exists from SourceInitialized on; before that it is zero and
                // the Win32 call has no window to change.
                Utils.RemoveWindowIconAndCloseButton((new WindowInteropHelper(this)).Handle);
            };
        }

        private void CheckTheme()
        {
            WindowHelper.SetDarkModeTitleBar(this);
            ThemeHelper.SetWindowsDialogStyles(Resources);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Sample Guard Security";

            // Set product icon
            ProductIcon.Source = new BitmapImage(new System.Uri("pack://application:,,,/ValneMex;component/Images/LogoWolfSecurity.png"));
            Utils.FixImageResolution(ProductIcon, this);

            CheckTheme();

            // Important: do this last, or window won't focus
            Utils.BringToFront(this);
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Accept clicked");

            AcceptedNotRejected = true;
            Close();
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Reject and remove clicked");

            AcceptedNotRejected = false;
            Close();
        }

        private void ViewLicense_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("License terms clicked");

            // Open EULA HTML on another thread so the ignore button UI updates immediately
            // HTML can take a few seconds to open
            mThreads.SendToBackgroundThread(() =>
            {
                Utils.OpenEula();
            });
        }
    }
}
