using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions;

/// <summary>
/// Interaction logic for DemoWarningView.xaml
/// </summary>
public partial class DemoWarningView : UserControl
{
    /// <summary>
    /// Constructor
    /// </summary>
    public DemoWarningView()
    {
        // Builds the controls declared in DemoWarningView.xaml.
        InitializeComponent();
    }
}
