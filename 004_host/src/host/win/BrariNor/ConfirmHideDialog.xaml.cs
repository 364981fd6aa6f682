/*
 * Modal confirmation dialog that shows the hide-button resource text, split into lines, and
 * reports acceptance only through its OK button.
 */
using System.Windows;
using ValneMex;

namespace BrariNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ConfirmHideDialog : Window
    {
        public ConfirmHideDialog()
        {
            InitializeComponent();

            Utils.SetWindowFlowDirection(this);

            this.dialogText.Text = Helpers.SplitStringLines(Properties.Resources.HideButtonDialogText);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, so the caller's ShowDialog returns true.
            this.DialogResult = true;
        }
    }
}
