/*
 * Builds and shows Windows toast notifications. Each toast starts with an action=openConsole
 * argument. Temporary toasts use the Default scenario, and permanent ones use Reminder, which
 * keeps the toast on screen until the user acts. Public builders add a type argument and the text,
 * and extension methods add buttons whose action argument is an action id. ShowToast groups each
 * toast by its type, so a later toast of the same type can replace it.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using ValneMex;
using Windows.UI.Notifications;

namespace IXVEVO.SecurityDashboard.KryptonModules;

public static class WindowsNotification
{
    public const string kToastType = "type";
    public const string kToastAction = "action";
    public const string kActionClose = "close";
    public const string kActionOpenConsole = "openConsole";
    public const string kActionOpenURL = "openURL";
    public const string kURL = "url";

    public const string kOutlookWarning = "outlookWarning";
    public const string kOfficeRetiredSKUWarning = "officeRetiredSKUWarning";
    public const string kAdobeRetiredSKUWarning = "adobeRetiredSKUWarning";
    public const string kContextMenuScanComplete = "contextMenuScanComplete";
    public const string kDriveInsertionScanComplete = "driveInsertionScanComplete";

    private static ToastContentBuilder MakeToast()
    {
        var toast = new ToastContentBuilder()
            .AddArgument(kToastAction, kActionOpenConsole);
            
        return toast;
    }

    private static ToastContentBuilder MakeTemporaryToast()
    {
        return MakeToast()
            .SetToastScenario(ToastScenario.Default);
    }

    public static ToastContentBuilder MakeTemporaryToast(string type, string description)
    {
        // For example, type outlookWarning gives the arguments action=openConsole and
        // type=outlookWarning, plus one line of text.
        return MakeTemporaryToast().AddArgument(kToastType, type).AddText(description);
    }

    private static ToastContentBuilder MakePermanentToast()
    {
        return MakeToast()
            .SetToastScenario(ToastScenario.Reminder);
    }

    public static ToastContentBuilder MakePermanentToast(string type, string description)
    {
        return MakePermanentToast().AddArgument(kToastType, type).AddText(description);
    }

    /// <summary>
    /// The button carries its own action argument, set to actionId.
    /// </summary>
    public static ToastContentBuilder AddSpecificAction(this ToastContentBuilder toast, string actionText, string actionId)
    {
        return toast.AddButton(
            new ToastButton()
                .SetContent(actionText)
                .AddArgument(kToastAction, actionId));
    }
    /// <summary>
    /// The button carries action=openURL and the url under the url key.
    /// </summary>
    public static ToastContentBuilder AddUrlAction(this ToastContentBuilder toast, string actionText, string url)
    {
        return toast.AddButton(
            new ToastButton()
                .SetContent(actionText)
                .AddArgument(kToastAction, kActionOpenURL)
                .AddArgument(kURL, url));
    }

    /// <summary>
    /// The button's label is the Close text from the shared resources.
    /// </summary>
    public static ToastContentBuilder AddCloseAction(this ToastContentBuilder toast)
    {
        return toast.AddButton(
            new ToastButton()
                .SetContent(ValneMex.Properties.Resources.Response_Close)
                .AddArgument(kToastAction, kActionClose));
    }

    /// <summary>
    /// A null toast is ignored. The default is to clear earlier toasts of the same type first.
    /// </summary>
    public static void ShowToast(ToastContentBuilder toast, string type, bool removeExisting = true)
    {
        if (toast != null)
        {
            if (removeExisting)
            {
				// Remove any existing toast of the same type.
				// Note that in the past we have tried showing toasts with the same tag but that lead to problems where updated toasts
				// do not get moved to Action Centre after they are dismissed.
				// Better to remove and re-create with a new tag but group things together so they aren't duplicated when dismissed.
                ToastNotificationManagerCompat.History.RemoveGroup(type);
            }

            // Setting Group to type is what lets a later call with the same type find and remove
            // this toast.
            toast.Show(t => t.Group = type);
        }
    }
}
