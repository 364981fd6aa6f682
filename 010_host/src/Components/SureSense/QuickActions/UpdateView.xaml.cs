using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions;

/// <summary>
/// Interaction logic for UpdateView.xaml
/// </summary>
public partial class UpdateView : UserControl
{
    public UpdateView()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
