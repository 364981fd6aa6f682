/*
 * Receives the COM callbacks for one advised subscription and forwards each one to its stored
 * delegate. The event provider creates one helper per added handler, then sets a single delegate
 * and the Advise cookie. The other three callbacks then return without doing anything.
 */
namespace ManageabilityLib
{
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class IBrDevicePerUserNotificationEvents_SinkHelper : IBrDevicePerUserNotificationEvents
    {
        public IBrDevicePerUserNotificationEvents_StateChangedEventHandler m_StateChangedDelegate;
        public IBrDevicePerUserNotificationEvents_DoActionsEventHandler m_DoActionsDelegate;
        public IBrDevicePerUserNotificationEvents_ReconnectedEventHandler m_ReconnectedDelegate;
        public IBrDevicePerUserNotificationEvents_DisconnectedEventHandler m_DisconnectedDelegate;
        /// <summary>
        /// Holds the cookie from Advise, which is passed back to Unadvise when the handler is
        /// removed or the provider cleans up.
        /// </summary>
        public int m_dwCookie;

        public void StateChanged(UserStateType b)
        {
            // A null delegate means this helper was created for a different event, so the callback
            // is ignored.
            if (m_StateChangedDelegate != null)
            {
                m_StateChangedDelegate(b);
            }
        }

        public void DoActions(ManagementAgentActionType b)
        {
            if (m_DoActionsDelegate != null)
            {
                m_DoActionsDelegate(b);
            }
        }

        public void Reconnected()
        {
            if (m_ReconnectedDelegate != null)
            {
                m_ReconnectedDelegate();
            }
        }

        public void Disconnected()
        {
            if (m_DisconnectedDelegate != null)
            {
                m_DisconnectedDelegate();
            }
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly creates helpers, and every
        /// field starts empty until the provider fills one delegate and the cookie.
        /// </summary>
        internal IBrDevicePerUserNotificationEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_StateChangedDelegate = null;
            m_DoActionsDelegate = null;
            m_ReconnectedDelegate = null;
            m_DisconnectedDelegate = null;
        }
    }
}
