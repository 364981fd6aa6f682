/*
 * Code-behind for a small dialog that asks for one text value, such as a folder or program path,
 * with an optional browse button. The caller picks the browse mode in the constructor. Loaded
 * selects and focuses the text, and Enter moves focus to OK. OK closes the dialog with the text as
 * its result, and Cancel closes it with null.
 */
using ValneMex;
using ControlzEx;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Input;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public partial class AddItemView : CustomDialogControl
    {
        /// <summary>
        /// Sets what the browse button does: None hides it, File opens a file picker limited to
        /// .exe, and Folder opens a folder picker.
        /// </summary>
        public enum ItemBrowserType
        {
            None,
            File,
            Folder
        }

        private ItemBrowserType mItemBrowserType;

        public AddItemView(string description, string input, ItemBrowserType itemBrowserType = ItemBrowserType.None)
        {
            InitializeComponent();
            Description.Text = description;
            Input.Text = input;
            mItemBrowserType = itemBrowserType;
            BrowseButton.Visibility = mItemBrowserType == ItemBrowserType.None ? Visibility.Collapsed : Visibility.Visible;
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting the whole text first means the first keystroke replaces a placeholder such
            // as c:\example instead of adding to it.
            Input.SelectAll();
            Input.Focus();
            KeyboardNavigationEx.Focus(Input);
        }

        void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Need this it we don't change focus and the default button doesn't get
                // the key event. See: Why a Button does not trigger on "Enter" key event when I have TextBox in it?
                KeyboardNavigationEx.Focus(OKButton);
            }
        }

        void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            if (mItemBrowserType == ItemBrowserType.File)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // Both pickers start from the current text; for c:\example.exe the file picker
                // opens in c:\ with example.exe filled in.
                dlg.FileName = Path.GetFileName(Input.Text);
                dlg.InitialDirectory = Path.GetDirectoryName(Input.Text);
                dlg.Filter = KryptonModules.Resources.Resources.FileTypeFilter_Executable + " (.exe)|*.exe";
                if (dlg.ShowDialog() == true)
                {
                    // The text is replaced only when the user confirms the picker, so cancelling
                    // keeps what was typed.
                    Input.Text = dlg.FileName;
                }
            }
            else if (mItemBrowserType == ItemBrowserType.Folder)
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowNewFolderButton = false;
                dlg.SelectedPath = Input.Text;
                dlg.Description = ValneMex.Properties.Resources.BrowseForFolderDescription;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Input.Text = dlg.SelectedPath;
                }
            }
        }

        void OnOKClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Add item confirmed - " + Input.Text);
            Close(Input.Text);
        }

        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // ManageExclusionsViewModel.GetNewItem treats a null result as a cancel.
            Close(null);
        }
    }
}
