/*
 * Implements the _ICOMClientEvents interface by forwarding each of its four calls to the matching
 * public delegate field. The internal constructor starts every field empty, so a call that arrives
 * before a delegate is assigned does nothing.
 */
using System;
namespace COMClientAPILib
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _ICOMClientEvents_SinkHelper : _ICOMClientEvents
    {
        /// <summary>
        /// Whoever holds the helper sets these public fields directly; each holds one delegate,
        /// which may itself be a multicast combination.
        /// </summary>
        public _ICOMClientEvents_OnClientStateEventHandler m_OnClientStateDelegate;
        public _ICOMClientEvents_OnEventEventHandler m_OnEventDelegate;
        public _ICOMClientEvents_OnAlarmEventHandler m_OnAlarmDelegate;
        public _ICOMClientEvents_OnSubscriptionEventEventHandler m_OnSubscriptionEventDelegate;
        public int m_dwCookie;
        /// <summary>
        /// Delivers EClientState values: 0 for disconnected and 1 for connected.
        /// </summary>
        public void OnClientState(EClientState state)
        {
            if (m_OnClientStateDelegate != null)
            {
                m_OnClientStateDelegate(state);
                return;
            }
        }

        public void OnEvent(System.Array events)
        {
            if (m_OnEventDelegate != null)
            {
                m_OnEventDelegate(events);
                return;
            }
        }

        /// <summary>
        /// OnAlarm and OnSubscriptionEvent pass their COM objects straight to the handler, which
        /// returns nothing to the caller.
        /// </summary>
        public void OnAlarm(Alarm alarm)
        {
            if (m_OnAlarmDelegate != null)
            {
                m_OnAlarmDelegate(alarm);
                return;
            }
        }

        public void OnSubscriptionEvent(SubscriptionEvent subscriptionEvent)
        {
            if (m_OnSubscriptionEventDelegate != null)
            {
                m_OnSubscriptionEventDelegate(subscriptionEvent);
                return;
            }
        }

        internal _ICOMClientEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnClientStateDelegate = null;
            m_OnEventDelegate = null;
            m_OnAlarmDelegate = null;
            m_OnSubscriptionEventDelegate = null;
        }
    }
}
