/*
 * Code-behind for a two-button confirmation dialog; once the controls are built, its text is
 * filled from a resource string passed through Helpers.SplitStringLines.
 */
using ValneMex;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.License.Dialogs
{
    public partial class DowngradeDialog
    {
        #region Constructor

        public DowngradeDialog()
        {
            InitializeComponent();
            DowngradeText.Text = Helpers.SplitStringLines(KryptonModules.Resources.Resources.DowngradeDialog_Text);
        }

        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// The two buttons differ only in the value given to Close: true for downgrade here, false
        /// for cancel below.
        /// </summary>
        private void DowngradeButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Downgrade button clicked");
            Close(true);
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Cancel button clicked");
            Close(false);
        }

        #endregion EventHandlers
    }
}
