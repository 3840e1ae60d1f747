/*
 * Connects managed OnLoad handlers to the loader's COM connection point. The constructor only
 * keeps the server as a connection point container. The first add looks up the _IAsynchLoadEvents
 * point and caches it. Each add then advises a new sink helper holding that one delegate. Remove
 * and Dispose unadvise by the cookie that Advise returned. All three take the provider's lock, so
 * the sink list and the cached point change together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace COMClientAPILib
{
    /// <summary>
    /// Joins the OnLoad handlers of _IAsynchLoadEvents_Event to the loader's _IAsynchLoadEvents
    /// connection point: each handler gets a sink helper of its own, advised while it is added.
    /// </summary>
    internal sealed class _IAsynchLoadEvents_EventProvider : _IAsynchLoadEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// There is one entry per add, so a handler added twice is advised twice, and each remove
        /// drops only the first matching sink.
        /// </summary>
        private List<_IAsynchLoadEvents_SinkHelper> m_aEventSinkHelpers = new List<_IAsynchLoadEvents_SinkHelper>();

        public _IAsynchLoadEvents_EventProvider(object pServer)
        {
            // The cast runs here, so a server that is not a connection point container fails with
            // InvalidCastException at construction rather than at the first add.
            m_ConnectionPointContainer = (IConnectionPointContainer)pServer;
        }

        public event _IAsynchLoadEvents_OnLoadEventHandler OnLoad
        {
            add
            {
                lock (this)
                {
                    // The point is looked up lazily, so a provider that never gets a handler never
                    // queries the server. Once found, the point is reused for every later advise.
                    if (m_ConnectionPoint == null)
                    {
                        Guid lSourceId = typeof(_IAsynchLoadEvents).GUID;
                        m_ConnectionPointContainer.FindConnectionPoint(ref lSourceId, out m_ConnectionPoint);
                    }
                    _IAsynchLoadEvents_SinkHelper lSink = new _IAsynchLoadEvents_SinkHelper();
                    lSink.m_OnLoadDelegate = value;
                    // Advise writes the cookie straight into the sink. If it throws, the sink
                    // never reaches the list, so Dispose will not try to unadvise it.
                    m_ConnectionPoint.Advise(lSink, out lSink.m_dwCookie);
                    m_aEventSinkHelpers.Add(lSink);
                }
            }
            remove
            {
                lock (this)
                {
                    // Delegate equality compares target and method, so a new delegate for the same
                    // method and object still matches. Removing a handler that was never added
                    // does nothing.
                    _IAsynchLoadEvents_SinkHelper lSink = m_aEventSinkHelpers.Find(s => s.m_OnLoadDelegate != null && s.m_OnLoadDelegate.Equals(value));
                    if (lSink != null)
                    {
                        m_aEventSinkHelpers.Remove(lSink);
                        m_ConnectionPoint.Unadvise(lSink.m_dwCookie);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                foreach (_IAsynchLoadEvents_SinkHelper lSink in m_aEventSinkHelpers)
                {
                    // Entries exist only after m_ConnectionPoint was found, so with an empty list
                    // the loop never touches it. A second Dispose finds the list cleared and does
                    // nothing.
                    m_ConnectionPoint.Unadvise(lSink.m_dwCookie);
                }
                m_aEventSinkHelpers.Clear();
            }
        }
    }
}
