// Stand-in for the Security Dashboard SDK's UI contracts: console window events, message and custom
// dialogs (child windows) and toast notifications.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.Sdk.UI
{
    public interface IConsoleWindowState
    {
        // The console window is opened for the first time in this session.
        event Action FirstActivation;

        event Action ConsoleActivated;

        event Action ConsoleDeactivated;
    }
}

namespace IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow
{
    public interface IChildWindowManager
    {
        Task<MessageDialogResult> ShowMessageDialog(string title, string message, MessageDialogParameters parameters);

        // Completes with the value the dialog closes with (null when closed otherwise).
        Task<object> ShowCustomDialog(string title, CustomDialogControl content);
    }

    public sealed class MessageDialogParameters
    {
        public enum MessageDialogButtons
        {
            Ok,
            OkCancel,
            YesNo
        }

        public enum MessageDialogImage
        {
            None,
            Information,
            Question,
            Warning,
            Error
        }

        public MessageDialogButtons Buttons { get; set; } = MessageDialogButtons.Ok;

        public MessageDialogImage Image { get; set; } = MessageDialogImage.None;

        public static MessageDialogParameters SimpleError() => new MessageDialogParameters { Image = MessageDialogImage.Error };

        public static MessageDialogParameters SimpleInformation() => new MessageDialogParameters { Image = MessageDialogImage.Information };
    }

    public sealed class MessageDialogResult
    {
        public enum MessageDialogResponse
        {
            Ok,
            Cancel,
            Yes,
            No
        }

        public MessageDialogResult(MessageDialogResponse response)
        {
            Response = response;
        }

        public MessageDialogResponse Response { get; }
    }

    // Content of a custom dialog; it ends the dialog with Close(result).
    public class CustomDialogControl : UserControl
    {
        public event EventHandler<object> CloseRequested;

        protected void Close(object result = null) => CloseRequested?.Invoke(this, result);
    }
}

namespace IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification
{
    public interface IToastNotificationService
    {
        // Completes with the value the toast closes with (null when dismissed).
        Task<object> ShowToastNotificationAsync(string title, CustomToastControl content, bool showCloseButton = true);
    }

    // Content of a toast; it ends the toast with Close(result).
    public class CustomToastControl : UserControl
    {
        public event EventHandler<object> CloseRequested;

        protected void Close(object result = null) => CloseRequested?.Invoke(this, result);
    }
}
