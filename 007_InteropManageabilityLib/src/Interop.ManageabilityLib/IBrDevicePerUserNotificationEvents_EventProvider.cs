/*
 * Turns COM connection-point notifications into four .NET events. The constructor keeps only a
 * weak reference to the source's connection-point container, and the first handler added looks up
 * the connection point for the event interface. Each added handler gets its own sink helper,
 * advised separately with its own cookie, and all four events share one helper list. Removing the
 * last helper, disposing, or finalizing unadvises and releases the connection point, so a later
 * add starts over. Every add, remove and cleanup runs under a lock on this instance.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;

    internal sealed partial class IBrDevicePerUserNotificationEvents_EventProvider : IBrDevicePerUserNotificationEvents_Event, IDisposable
    {
        /// <summary>
        /// The reference is weak so that this provider does not keep the COM source alive; Init
        /// reads its Target when connecting.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Holds one entry per added handler across all four events. It is null before the first
        /// add and again after the last remove or a cleanup.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Serves as the connected marker: add calls Init while it is null, and Cleanup returns at
        /// once while it is null.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the interface id built below and starts an empty
        /// helper list. Add calls it only while no connection point is held.
        /// </summary>
        private void Init()
        {
            IConnectionPoint pConnectionPoint = null;
            // These 16 bytes form the interface id that FindConnectionPoint matches, so they must
            // equal the sink interface's id or the lookup fails.
            Guid IID_IBrDevicePerUserNotificationEvents = new Guid(new byte[] { 0x97, 0xc2, 0x35, 0xac, 0x70, 0x0a, 0xb6, 0x4b, 0xbb, 0x02, 0x70, 0x6e, 0xbb, 0xb7, 0x73, 0x88 });
            ((IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref IID_IBrDevicePerUserNotificationEvents, out pConnectionPoint);
            m_ConnectionPoint = pConnectionPoint;
            // A fresh list is made here, so a reconnect after a full removal never sees old
            // helpers.
            m_aEventSinkHelpers = new ArrayList();
        }

        public event IBrDevicePerUserNotificationEvents_StateChangedEventHandler StateChanged
        {
            add
        {
            // Locking this instance keeps add, remove and Cleanup from interleaving on the shared
            // list and connection point.
            lock(this)
            {
                // The connection point is null on the first add and again after the last handler
                // was removed, so connecting is lazy and can restart.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // A new helper is made for every handler, even for the same delegate added twice,
                // so each gets its own cookie; two adds give two helpers and two cookies.
                IBrDevicePerUserNotificationEvents_SinkHelper Helper = new IBrDevicePerUserNotificationEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the helper joins the list, so if Advise throws, the list is
                // left unchanged.
                m_ConnectionPoint.Advise(Helper, out cookie);
                Helper.m_dwCookie = cookie;
                // Only this event's delegate is set; the helper's other three stay null, so their
                // callbacks do nothing.
                Helper.m_StateChangedDelegate = value;
                m_aEventSinkHelpers.Add(Helper);
            }
        }

            // Unadvises and drops only the first helper whose StateChanged delegate equals value,
            // so a handler added twice needs two removes.
            remove
        {
            lock(this)
            {
                // The list is null before any add or after a full cleanup, so a remove at that
                // point does nothing.
                if (m_aEventSinkHelpers == null) return;

                int eventSinkCount = m_aEventSinkHelpers.Count;
                // eventSinkCount is read once, and the loop stays within bounds because it breaks
                // right after RemoveAt.
                for (int index = 0; index < eventSinkCount; index++)
                {
                    IBrDevicePerUserNotificationEvents_SinkHelper helper = (IBrDevicePerUserNotificationEvents_SinkHelper)m_aEventSinkHelpers[index];
                    // Helpers made for the other three events hold null here and are skipped.
                    if ((helper.m_StateChangedDelegate != null) && (helper.m_StateChangedDelegate.Equals(value)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        // If this was the last helper of any event, the connection point is
                        // released and both fields are cleared, so the next add calls Init again.
                        // With one StateChanged and one DoActions handler, only the second removal
                        // releases it.
                        if (m_aEventSinkHelpers.Count <= 0)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }            
        }
        }

        /// <summary>
        /// Uses the same add and remove scheme as StateChanged, but matches helpers on their
        /// DoActions delegate; each add still makes its own helper and cookie.
        /// </summary>
        public event IBrDevicePerUserNotificationEvents_DoActionsEventHandler DoActions
        {
            add
        {
            lock(this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IBrDevicePerUserNotificationEvents_SinkHelper Helper = new IBrDevicePerUserNotificationEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(Helper, out cookie);
                Helper.m_dwCookie = cookie;
                Helper.m_DoActionsDelegate = value;
                m_aEventSinkHelpers.Add(Helper);
            }
        }

            remove
        {
            lock(this)
            {
                if (m_aEventSinkHelpers == null) return;

                // Helpers of every event share this list, so removing the last DoActions handler
                // releases the connection point only if no other event's handler remains.
                int eventSinkCount = m_aEventSinkHelpers.Count;
                for (int index = 0; index < eventSinkCount; index++)
                {
                    IBrDevicePerUserNotificationEvents_SinkHelper helper = (IBrDevicePerUserNotificationEvents_SinkHelper)m_aEventSinkHelpers[index];
                    if ((helper.m_DoActionsDelegate != null) && (helper.m_DoActionsDelegate.Equals(value)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (m_aEventSinkHelpers.Count <= 0)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }            
        }
        }

        /// <summary>
        /// Uses the same scheme as StateChanged, matching helpers on their Reconnected delegate,
        /// which takes no arguments.
        /// </summary>
        public event IBrDevicePerUserNotificationEvents_ReconnectedEventHandler Reconnected
        {
            add
        {
            lock(this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IBrDevicePerUserNotificationEvents_SinkHelper Helper = new IBrDevicePerUserNotificationEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(Helper, out cookie);
                Helper.m_dwCookie = cookie;
                Helper.m_ReconnectedDelegate = value;
                m_aEventSinkHelpers.Add(Helper);
            }
        }

            remove
        {
            lock(this)
            {
                if (m_aEventSinkHelpers == null) return;

                int eventSinkCount = m_aEventSinkHelpers.Count;
                for (int index = 0; index < eventSinkCount; index++)
                {
                    IBrDevicePerUserNotificationEvents_SinkHelper helper = (IBrDevicePerUserNotificationEvents_SinkHelper)m_aEventSinkHelpers[index];
                    if ((helper.m_ReconnectedDelegate != null) && (helper.m_ReconnectedDelegate.Equals(value)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (m_aEventSinkHelpers.Count <= 0)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }            
        }
        }

        /// <summary>
        /// Uses the same scheme as StateChanged, matching helpers on their Disconnected delegate;
        /// as with each event, only the first equal delegate is removed per call.
        /// </summary>
        public event IBrDevicePerUserNotificationEvents_DisconnectedEventHandler Disconnected
        {
            add
        {
            lock(this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IBrDevicePerUserNotificationEvents_SinkHelper Helper = new IBrDevicePerUserNotificationEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(Helper, out cookie);
                Helper.m_dwCookie = cookie;
                Helper.m_DisconnectedDelegate = value;
                m_aEventSinkHelpers.Add(Helper);
            }
        }

            remove
        {
            lock(this)
            {
                if (m_aEventSinkHelpers == null) return;

                int eventSinkCount = m_aEventSinkHelpers.Count;
                for (int index = 0; index < eventSinkCount; index++)
                {
                    IBrDevicePerUserNotificationEvents_SinkHelper helper = (IBrDevicePerUserNotificationEvents_SinkHelper)m_aEventSinkHelpers[index];
                    if ((helper.m_DisconnectedDelegate != null) && (helper.m_DisconnectedDelegate.Equals(value)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (m_aEventSinkHelpers.Count <= 0)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }            
        }
        }

        /// <summary>
        /// Only stores the container, and no COM call happens until the first handler is added. The
        /// cast throws InvalidCastException if the object is not a connection-point container.
        /// </summary>
        public IBrDevicePerUserNotificationEvents_EventProvider(Object ContainerObject)
        {
            m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)ContainerObject, false);
        }

        /// <summary>
        /// Unadvises every helper now; SuppressFinalize then skips the finalizer, since nothing is
        /// left to release.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up when Dispose was never called. Exceptions are swallowed because one that
        /// escapes a finalizer would end the process.
        /// </summary>
        ~IBrDevicePerUserNotificationEvents_EventProvider()
        {
            try
            {
                Cleanup();
            }
            catch (Exception)
            {
            }
        }

        // Unadvises every sink helper and releases the connection point (what tlbimp's Finalize does).
        private void Cleanup()
        {
            lock(this)
            {
                // Returns early when nothing is connected, so repeat calls do no second Unadvise
                // or release.
                if (m_ConnectionPoint == null) return;
                // Walks the shared list holding helpers for all four events, each with its own
                // cookie.
                foreach (IBrDevicePerUserNotificationEvents_SinkHelper helper in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                // Clearing both fields restores the state from before the first add, so a later
                // add reconnects through Init.
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
