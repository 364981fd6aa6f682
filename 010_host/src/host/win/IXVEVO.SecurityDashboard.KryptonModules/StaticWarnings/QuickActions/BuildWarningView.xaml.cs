/*
 * Code-behind for a WPF user control whose only logic loads its XAML layout.
 */
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions;

public partial class BuildWarningView : UserControl
{
    public BuildWarningView()
    {
        InitializeComponent();
    }
}
