/*
 * Keeps the last user-present flag pushed by a UserPresenceObserver, so reminders can ask
 * IsUserPresent at any time. The flag defaults to true until the first event arrives. Unregister
 * stops the notifications and releases the observer.
 */
using System;

using ValneMex;

namespace QuaraTec
{
    class UserPresenceTracker : IUserPresenceTracker, IUserPresenceHandler
    {
        UserPresenceObserver mUserPresenceObserver;
        bool mUserPresent = true;

        public UserPresenceTracker()
        {
            mUserPresenceObserver = new UserPresenceObserver();
            mUserPresenceObserver.RegisterForNotifications();
            mUserPresenceObserver.SetHandler(this);
        }

        ~UserPresenceTracker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            Unregister();
        }

        /// <summary>
        /// Nulling the observer makes repeated calls, from the tray's Dispose and from this
        /// object's own Dispose or finalizer, do nothing after the first.
        /// </summary>
        public void Unregister()
        {
            if (mUserPresenceObserver != null)
            {
                mUserPresenceObserver.UnregisterForNotifications();
                mUserPresenceObserver.Dispose();
                mUserPresenceObserver = null;
            }
        }

        public void OnUserPresenceEvent(bool userPresent)
        {
            Log.Debug($"User present = {userPresent.ToString()}");
            mUserPresent = userPresent;
        }

        public bool IsUserPresent()
        {
            return mUserPresent;
        }
    }
}
