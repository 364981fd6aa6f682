/*
 * Builds and shows Windows toast notifications through the toolkit's ToastContentBuilder. Every
 * toast starts with an action argument of openConsole; temporary toasts use the default scenario
 * and permanent ones the Reminder scenario, then gain a type argument and text. Optional toasts
 * also get Close and Don't-show-again buttons whose action argument names the choice. Toasts are
 * shown with their type as the group, so RemoveToast and ShowUpdatedToast can replace the toast of
 * a given type.
 */
using ValneMex.Alerts;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Threading;
using Windows.UI.Notifications;
using ValneMex;
using Windows.Data.Xml.Dom;

namespace QuaraTec
{
    // Some C# helpers to paper over the C++ "AddArgument"/"AddAction" shenanigans
    public static class WindowsNotification
    {
        /// <summary>
        /// kToastType and kToastAction are the argument keys; the other constants are values placed
        /// under them.
        /// </summary>
        public const string kToastType                 = "type";
                                                       
        public const string kToastAction               = "action";
        public const string kActionDontRemindAgain     = "dontRemindAgain";
        public const string kActionRestart             = "restart";
        public const string kActionClose               = "close";
        public const string kActionOpenConsole         = "openConsole";
        public const string kActionDisableLogging      = "disableLogging";
                                                       
        public const string kWelcomeReminder           = "welcomeReminder";
        public const string kLoggingReminder           = "loggingReminder";

        private static ToastContentBuilder MakeToast()
        {
            return new ToastContentBuilder()
                .AddArgument(kToastAction, kActionOpenConsole);
        }

        private static ToastContentBuilder MakeTemporaryToast()
        {
            return MakeToast()
                .SetToastScenario(ToastScenario.Default);
        }

        /// <summary>
        /// The Reminder scenario keeps the toast on screen until the user acts on it, unlike the
        /// default scenario.
        /// </summary>
        private static ToastContentBuilder MakePermanentToast()
        {
            return MakeToast()
                .SetToastScenario(ToastScenario.Reminder);
        }

        public static ToastContentBuilder AddSpecificAction(this ToastContentBuilder toast, string actionId, string actionText)
        {
            return toast.AddButton(new ToastButton().SetContent(actionText).AddArgument(kToastAction, actionId));
        }    

        public static ToastContentBuilder AddCloseAction(this ToastContentBuilder toast)
        {
            return toast.AddButton(new ToastButton().SetContent(ValneMex.Properties.Resources.Response_Close).AddArgument(kToastAction, kActionClose));
        }

        public static ToastContentBuilder AddDontRemindAction(this ToastContentBuilder toast)
        {
            return toast.AddButton(new ToastButton().SetContent(QuaraTec.Properties.Resources.NotifyDontShowAgain).AddArgument(kToastAction, kActionDontRemindAgain));
        }
        public static ToastContentBuilder MakeTemporaryToast( string type, string description )
        {
            return MakeTemporaryToast()
                .AddArgument(kToastType, type)
                .AddText(description);
        }

        public static ToastContentBuilder MakeTemporaryOptionalToast(string type, string description)
        {
            return MakeTemporaryToast(type, description)
                .AddCloseAction()
                .AddDontRemindAction();
        }

        /// <summary>
        /// Picks the plain or the optional builder; optional adds the Close and Don't-show-again
        /// buttons.
        /// </summary>
        public static ToastContentBuilder MakeTemporaryToast(string type, string description, bool optional)
        {
            if (!optional) { return MakeTemporaryToast(type, description); }

            return MakeTemporaryOptionalToast(type, description);
        }

        public static ToastContentBuilder MakePermanentToast( string type, string description )
        {
            return MakePermanentToast()
                .AddArgument(kToastType, type)
                .AddText(description);
        }

        private static void ShowToast(ToastContentBuilder toast, string type, bool external)
        {
            if (toast != null)
            {
                // The group is set to the type, the key RemoveToast uses to clear it from
                // notification history.
                toast.Show(t => t.Group = type );
            }

            // Give the message a chance to get displayed if we're called from outside the main thread
            if (external) { Thread.Sleep(3000); }
        }

        /// <summary>
        /// external defaults to true, so callers get the 3-second wait unless they pass false.
        /// </summary>
        public static void ShowNewToast(ToastContentBuilder toast, string type, bool external=true)
        {
            ShowToast(toast, type, external);
        }

        public static void ShowUpdatedToast(ToastContentBuilder toast, string type, bool external = true)
        {
            // Removing first matters: removing after showing would also remove the new toast,
            // since both share the group.
            RemoveToast(type);
            ShowToast(toast, type, external);
        }

        public static void RemoveToast(string type)
        {
            // Removes every toast in the group from notification history.
            ToastNotificationManagerCompat.History.RemoveGroup(type);
        }

    }
}
