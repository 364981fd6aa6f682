using ValneMex;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraTec
{
    // Shows the custom web popup that UserInteraction.CustomPopupData names (a JSON object with its "Id"), checked
    // every CustomPopupCheckInterval after CustomPopupCheckDelay; once closed it is not shown again unless the user
    // chose to be reminded later ("Closed" is kept in the same object).
    public class CustomReminder : WebViewReminder
    {
        public delegate void OnReminderShow(string id, Uri uri);

        private const string kPopupDataName = "UserInteraction.CustomPopupData";
        private const string kIdName = "Id";
        private const string kClosedName = "Closed";

        private Timer mTimer;
        private OnReminderShow mShowReminder;
        private IUserPresenceTracker mUserPresenceTracker;

        public CustomReminder(OnReminderShow showReminder, IUserPresenceTracker userPresenceTracker)
        {
            mShowReminder = showReminder;
            mUserPresenceTracker = userPresenceTracker;

            if (!CppLibs.IsProductActivated())
            {
                Log.Debug("Product is not activated");
                return;
            }

            if (CppLibs.IsRetailDemoMode())
            {
                Log.Debug("Disabled in demo mode");
                return;
            }

            // config values are in minutes
            int checkInterval = CppLibs.GetPropertyInteger("UserInteraction.CustomPopupCheckInterval") * 60;
            if (checkInterval <= 0)
            {
                Log.Debug("Disabled by check interval");
                return;
            }

            int checkDelay = CppLibs.GetPropertyInteger("UserInteraction.CustomPopupCheckDelay") * 60;

            mTimer = new Timer(CheckReminderCallback, null, checked(checkDelay * 1000), checked(checkInterval * 1000));
        }

        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        private async void CheckReminder()
        {
            try
            {
                if (WebViewDialog.IsPopupOpen()) { return; }

                string id = GetPopupToShow();
                if (id == null) { return; }

                if (!CppLibs.HasRequiredWebView2Runtime())
                {
                    Log.Error("Failed to find webview runtime installation");
                    return;
                }

                if (!CppLibs.IsToastNotificationAllowed())
                {
                    Log.Debug("Not showing popup because of Do Not Disturb state");
                    return;
                }

                if (!mUserPresenceTracker.IsUserPresent())
                {
                    Log.Debug("Not showing popup because user is not present");
                    return;
                }

                await ShowPopup(id);
            }
            catch (Exception e)
            {
                Log.Error("Exception from CheckReminder(): " + e.Message);
            }
        }

        private static Dictionary<string, object> ReadPopupData()
        {
            string jsonStr = CppLibs.GetPropertyString(kPopupDataName);
            if (string.IsNullOrEmpty(jsonStr)) { return null; }

            try
            {
                return new JsonParser(jsonStr).Parse() as Dictionary<string, object>;
            }
            catch (FormatException e)
            {
                Log.Error("Exception parsing custom popup data: " + e.Message);
                return null;
            }
        }

        // The id of the popup to show: a valid id that has not been closed for good
        public static string GetPopupToShow()
        {
            Dictionary<string, object> data = ReadPopupData();
            if (data == null) { return null; }

            string id = Value.AsString(Value.Get(data, kIdName));
            if (string.IsNullOrEmpty(id) || !CheckIdValid(id))
            {
                Log.Error("Custom popup has invalid id: " + id);
                return null;
            }

            return Value.AsBool(Value.Get(data, kClosedName)) ? null : id;
        }

        private async Task<bool> ShowPopup(string id)
        {
            Uri uri = await GetReachablePopupUri(id);
            if (uri == null)
            {
                return false;
            }

            mShowReminder(id, uri);

            return true;
        }

        public override void RememberPopupShown(string id)
        {
        }

        public override void RememberPopupClosed(string id, bool remindLater)
        {
            if (remindLater) { return; }

            try
            {
                Dictionary<string, object> data = ReadPopupData();
                if (data == null || Value.AsString(Value.Get(data, kIdName)) != id) { return; }

                data[kClosedName] = true;
                CppLibs.SetProperty(kPopupDataName, JsonSerialiser.Serialise(data), CppLibs.PropertyType.LOCAL);
            }
            catch (Exception e)
            {
                Log.Error("Failed to remember that popup '" + id + "' was closed - " + e.Message);
            }
        }
    }
}
