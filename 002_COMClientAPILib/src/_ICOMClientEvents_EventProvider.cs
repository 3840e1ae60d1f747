/*
 * Connects the client's four managed events to one COM connection point that they all share. Each
 * add calls Advise with a lambda that stores the handler in that event's delegate field of a new
 * sink helper, so a sink carries exactly one handler and its other fields stay null. Each remove
 * calls Unadvise with a predicate that finds the first sink holding an equal delegate in that same
 * field. The point is found on the first add and cached, and Dispose unadvises whatever sinks
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace COMClientAPILib
{
    /// <summary>
    /// Joins the handlers of _ICOMClientEvents_Event to the server's _ICOMClientEvents connection
    /// point: each handler gets a sink helper of its own, advised while the handler is added.
    /// </summary>
    internal sealed class _ICOMClientEvents_EventProvider : _ICOMClientEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Sinks of all four events share this list. The null check in each remove predicate keeps
        /// a sink of another event from matching.
        /// </summary>
        private List<_ICOMClientEvents_SinkHelper> m_aEventSinkHelpers = new List<_ICOMClientEvents_SinkHelper>();

        public _ICOMClientEvents_EventProvider(object pServer)
        {
            // A server that is not a connection point container fails here, at construction.
            m_ConnectionPointContainer = (IConnectionPointContainer)pServer;
        }

        private void Advise(Action<_ICOMClientEvents_SinkHelper> pSetDelegate)
        {
            lock (this)
            {
                // The point is looked up on the first add of any of the four events and reused
                // afterwards.
                if (m_ConnectionPoint == null)
                {
                    Guid lSourceId = typeof(_ICOMClientEvents).GUID;
                    m_ConnectionPointContainer.FindConnectionPoint(ref lSourceId, out m_ConnectionPoint);
                }
                _ICOMClientEvents_SinkHelper lSink = new _ICOMClientEvents_SinkHelper();
                // The delegate is stored before Advise, so the sink is complete before the server
                // can call it.
                pSetDelegate(lSink);
                m_ConnectionPoint.Advise(lSink, out lSink.m_dwCookie);
                m_aEventSinkHelpers.Add(lSink);
            }
        }

        private void Unadvise(Predicate<_ICOMClientEvents_SinkHelper> pHoldsDelegate)
        {
            lock (this)
            {
                // Find returns the first match, so a handler added twice needs two removes. A
                // handler that was never added leaves the list unchanged.
                _ICOMClientEvents_SinkHelper lSink = m_aEventSinkHelpers.Find(pHoldsDelegate);
                if (lSink != null)
                {
                    // The sink leaves the list before Unadvise is called, so it is gone from the
                    // list even if Unadvise throws.
                    m_aEventSinkHelpers.Remove(lSink);
                    m_ConnectionPoint.Unadvise(lSink.m_dwCookie);
                }
            }
        }

        public event _ICOMClientEvents_OnClientStateEventHandler OnClientState
        {
            add { Advise(s => s.m_OnClientStateDelegate = value); }
            remove { Unadvise(s => s.m_OnClientStateDelegate != null && s.m_OnClientStateDelegate.Equals(value)); }
        }

        public event _ICOMClientEvents_OnEventEventHandler OnEvent
        {
            add { Advise(s => s.m_OnEventDelegate = value); }
            remove { Unadvise(s => s.m_OnEventDelegate != null && s.m_OnEventDelegate.Equals(value)); }
        }

        public event _ICOMClientEvents_OnAlarmEventHandler OnAlarm
        {
            add { Advise(s => s.m_OnAlarmDelegate = value); }
            remove { Unadvise(s => s.m_OnAlarmDelegate != null && s.m_OnAlarmDelegate.Equals(value)); }
        }

        public event _ICOMClientEvents_OnSubscriptionEventEventHandler OnSubscriptionEvent
        {
            add { Advise(s => s.m_OnSubscriptionEventDelegate = value); }
            remove { Unadvise(s => s.m_OnSubscriptionEventDelegate != null && s.m_OnSubscriptionEventDelegate.Equals(value)); }
        }

        public void Dispose()
        {
            lock (this)
            {
                // Sinks exist only after the point was found, so m_ConnectionPoint is set whenever
                // this loop runs. The list is cleared afterwards, so a second Dispose does
                // nothing.
                foreach (_ICOMClientEvents_SinkHelper lSink in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(lSink.m_dwCookie);
                }
                m_aEventSinkHelpers.Clear();
            }
        }
    }
}
