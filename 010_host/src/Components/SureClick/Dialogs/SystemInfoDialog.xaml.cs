using ValneMex;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.Dialogs
{
    /// <summary>
    ///     Interaction logic for SystemInfoDialog.xaml
    ///     ☗_☗ Important Security
    ///     ⚠️ When modifying code, ensure adherence to secure software development practices and thorough peer review.
    /// </summary>
    public partial class SystemInfoDialog : Window
    {
        private List<SystemInfoEntry> mSoftwareInfoList = new List<SystemInfoEntry>();
        private List<SystemInfoEntry> mHardwareInfoList = new List<SystemInfoEntry>();

        /// <summary>
        ///     Constructor
        /// </summary>
        public SystemInfoDialog(ReadOnlyCollection<SystemInfoEntry> infoList)
        {
            // The window's named controls exist only after this call, so the ItemsSource
            // assignments below must come after it.
            InitializeComponent();
            Utils.SetWindowFlowDirection (this);

            // A null list leaves both lists empty, so both grids still get an empty source rather
            // than null.
            if (infoList != null)
            {
                foreach (SystemInfoEntry item in infoList)
                {
                    // Every entry lands in exactly one list: anything not flagged as software is
                    // shown as hardware.
                    if (item.IsSoftware)
                    {
                        mSoftwareInfoList.Add(item);
                    }
                    else
                    {
                        mHardwareInfoList.Add(item);
                    }
                }
            }

            // ReadOnlyCollection wraps the list without copying and raises no change events, so
            // both lists must be complete before this point.
            SupportInfoSoftware.ItemsSource = new ReadOnlyCollection<SystemInfoEntry>(mSoftwareInfoList);
            SupportInfoHardware.ItemsSource = new ReadOnlyCollection<SystemInfoEntry>(mHardwareInfoList);
        }

        /// <summary>
        ///     Loaded routed event
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.SetDarkModeTitleBar(this);
        }

        /// <summary>
        ///     Change the vertical scroll in the correct direction instead of the reversed default.
        ///     This fixes all items in the dialog.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer scv)
            {
                // The wheel's Delta size is ignored: each event scrolls exactly one line, up for a
                // positive Delta and down for zero or negative.
                if (e.Delta > 0)
                {
                    scv.LineUp();
                }
                else
                {
                    scv.LineDown();
                }
                // Marking the event handled stops the ScrollViewer's own wheel scrolling, so a
                // notch does not scroll twice.
                e.Handled = true;
            }
        }
    }
}
