/*
 * Code-behind for the exclusions dialog. Each add or remove button awaits the matching
 * ManageExclusionsViewModel method through DataContext, then puts keyboard focus back on that
 * list's Add button. Nothing happens if DataContext is not that view model, and Close ends the
 * dialog with a null result.
 */
using ControlzEx;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using System.Windows;
using System.Windows.Controls;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public partial class ManageExclusionsView : CustomDialogControl
    {
        private readonly ISureSenseService mService;
        private readonly IChildWindowManager mChildWindowManager;

        public ManageExclusionsView(ISureSenseService service, IChildWindowManager childWindowManager)
        {
            mService = service;
            mChildWindowManager = childWindowManager;
            InitializeComponent();
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            KeyboardNavigationEx.Focus(CloseButton);
        }

        void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close(null);
        }

        async void OnAddFolderExclusionClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ManageExclusionsViewModel;
            if (viewModel is not null)
            {
                await viewModel.AddFolderExclusion();
                // Focus is restored after the awaited child dialogs close. Add is used because it
                // stays enabled whenever exclusions are supported.
                KeyboardNavigationEx.Focus(AddFolderButton);
            }
        }

        async void OnRemoveFolderExclusionClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ManageExclusionsViewModel;
            if (viewModel is not null)
            {
                await viewModel.RemoveFolderExclusion();
                // Focus does not go to Remove because its enabled state follows the selection,
                // which the refreshed list may no longer have.
                KeyboardNavigationEx.Focus(AddFolderButton);
            }
        }

        async void OnAddProcessExclusionClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ManageExclusionsViewModel;
            if (viewModel is not null)
            {
                await viewModel.AddProcessExclusion();
                KeyboardNavigationEx.Focus(AddProcessButton);
            }
        }

        async void OnRemoveProcessExclusionClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ManageExclusionsViewModel;
            if (viewModel is not null)
            {
                await viewModel.RemoveProcessExclusion();
                KeyboardNavigationEx.Focus(AddProcessButton);
            }
        }

        void IgnoreSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles as a routed event. Marking it handled keeps list selection
            // changes from reaching handlers on parent controls.
            e.Handled = true;
        }
    }
}
