// Stand-in for the Security Dashboard's child windows and toasts: message dialogs, custom dialogs and
// toast notifications, each in a plain window; a custom dialog or toast completes with the value its
// content closes with (null when the window is closed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using static IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow.MessageDialogParameters;
using static IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow.MessageDialogResult;

namespace SecurityDashboard
{
    internal sealed class HostWindows : IChildWindowManager, IToastNotificationService
    {
        private readonly List<Window> mToasts = new List<Window>();

        public Task<MessageDialogResult> ShowMessageDialog(string title, string message, MessageDialogParameters parameters) =>
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var buttons = parameters.Buttons switch
                {
                    MessageDialogButtons.OkCancel => MessageBoxButton.OKCancel,
                    MessageDialogButtons.YesNo => MessageBoxButton.YesNo,
                    _ => MessageBoxButton.OK
                };
                var image = parameters.Image switch
                {
                    MessageDialogImage.Information => MessageBoxImage.Information,
                    MessageDialogImage.Question => MessageBoxImage.Question,
                    MessageDialogImage.Warning => MessageBoxImage.Warning,
                    MessageDialogImage.Error => MessageBoxImage.Error,
                    _ => MessageBoxImage.None
                };
                var response = MessageBox.Show(message, title, buttons, image) switch
                {
                    MessageBoxResult.Cancel => MessageDialogResponse.Cancel,
                    MessageBoxResult.Yes => MessageDialogResponse.Yes,
                    MessageBoxResult.No => MessageDialogResponse.No,
                    _ => MessageDialogResponse.Ok
                };
                return new MessageDialogResult(response);
            }).Task;

        public Task<object> ShowCustomDialog(string title, CustomDialogControl content) =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new Window { Title = title, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                return Show(window, content, handler => content.CloseRequested += handler);
            });

        public Task<object> ShowToastNotificationAsync(string title, CustomToastControl content, bool showCloseButton = true) =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new Window
                {
                    Title = title,
                    Topmost = true,
                    ShowActivated = false,
                    ShowInTaskbar = false,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = showCloseButton ? WindowStyle.ToolWindow : WindowStyle.None
                };
                // Stack the toasts up from the bottom right corner of the work area.
                window.Loaded += (_, _) =>
                {
                    var area = SystemParameters.WorkArea;
                    window.Left = area.Right - window.ActualWidth;
                    window.Top = area.Bottom - mToasts.TakeWhile(w => w != window).Sum(w => w.ActualHeight) - window.ActualHeight;
                };
                mToasts.Add(window);
                window.Closed += (_, _) => mToasts.Remove(window);
                return Show(window, content, handler => content.CloseRequested += handler);
            });

        private static Task<object> Show(Window window, UserControl content, Action<EventHandler<object>> onCloseRequested)
        {
            var result = new TaskCompletionSource<object>();
            onCloseRequested((_, value) =>
            {
                result.TrySetResult(value);
                window.Close();
            });
            window.Closed += (_, _) =>
            {
                window.Content = null;
                result.TrySetResult(null);
            };
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.Content = content;
            window.Show();
            return result.Task;
        }
    }
}
