/*
 * Backs the SureSense EULA prompt with a logo path and the agreement text split around one
 * hyperlink. It logs the hyperlink, accept and reject actions and passes each to the injected
 * service. While the screen is active, it listens for Windows accessibility changes and re-picks
 * the logo, so turning high contrast on or off swaps the image live.
 */
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions
{
    internal class AcceptEulaViewModel : Screen
    {
        readonly ISureSenseService mService;

        private string mSureSenseLogo = "";
        public string SureSenseLogo
        {
            get { return mSureSenseLogo; }
            set { SetAndNotify(ref mSureSenseLogo, value); }
        }

        public string PrefixText { get; set; }
        public string HyperlinkText { get; set; }
        public string SuffixText { get; set; }

        public AcceptEulaViewModel(ISureSenseService service)
        {
            mService = service;

            UpdateLogo();

            // Indices 0 to 2 are read below, so the resource text must split into at least three
            // parts: before, inside and after the link.
            string[] splitString = ValneMex.Helpers.SplitStringContainingHyperlink(Resources.Resources.QuickAction_SureSenseEula_Text);

            PrefixText = splitString[0];
            HyperlinkText = splitString[1];
            SuffixText = splitString[2];
        }

        protected override void OnActivate()
        {
            // SystemEvents is static and holds this handler, keeping the view model reachable
            // until OnDeactivate removes it.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        protected override void OnDeactivate()
        {
            // A freshly built delegate still unsubscribes, because delegates compare equal by
            // target and method.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.Accessibility)
            {
               UpdateLogo();
            }
        }

        private void UpdateLogo()
        {
            // High contrast selects the _HC image, and SetAndNotify raises change notification so
            // the bound image refreshes.
            if (System.Windows.SystemParameters.HighContrast)
            {
                SureSenseLogo = "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense_HC.png";
            }
            else
            {
                SureSenseLogo = "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense.png";
            }
        }

        public void Hyperlink_Click()
        {
            ValneMex.Log.Event("Sure Sense EULA hyperlink clicked");
            mService.OpenLicenseText();
        }

        public void Accept()
        {
            ValneMex.Log.Event("Sure Sense EULA accept button clicked");
            mService.SetLicenseResult(true);
        }

        public void Reject()
        {
            ValneMex.Log.Event("Sure Sense EULA reject button clicked");

            ValneMex.Controls.ConfirmRejectEulaDialog dialog = new ValneMex.Controls.ConfirmRejectEulaDialog();

            dialog.ShowDialog();

            // Only an explicit true from the dialog is forwarded as true; a null or false result
            // becomes false.
            bool developerRejectedAgreement = dialog.AcceptedNotRejected.HasValue && dialog.AcceptedNotRejected.Value;

            mService.SetLicenseResult(developerRejectedAgreement);
        }
    }
}
