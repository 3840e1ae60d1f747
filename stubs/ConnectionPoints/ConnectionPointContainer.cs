// Stand-in for the server side of a COM object's connection points (the native client server of
// COMClientAPILib cannot run here): a container with one connection point per source interface,
// which keeps the advised sinks and lets a caller raise an event on all of them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Stubs.ConnectionPoints
{
    public class ConnectionPointContainer : IConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<Guid, ConnectionPoint> mPoints = new Dictionary<Guid, ConnectionPoint>();

        public ConnectionPointContainer(params Type[] pSourceInterfaces)
        {
            foreach (Type lSource in pSourceInterfaces)
            {
                mPoints[lSource.GUID] = new ConnectionPoint(this, lSource.GUID);
            }
        }

        public ConnectionPoint this[Type pSourceInterface]
        {
            get { return mPoints[pSourceInterface.GUID]; }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ConnectionPoint lPoint;
            if (!mPoints.TryGetValue(riid, out lPoint))
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = lPoint;
        }

        /// <summary>
        /// Throws here, whereas a COM connection point container returns an enumerator of its
        /// points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }
    }

    public class ConnectionPoint : IConnectionPoint
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly IConnectionPointContainer mContainer;
        private readonly Guid mInterface;
        private readonly SortedDictionary<int, object> mSinks = new SortedDictionary<int, object>();
        private int mLastCookie;

        internal ConnectionPoint(IConnectionPointContainer pContainer, Guid pInterface)
        {
            mContainer = pContainer;
            mInterface = pInterface;
        }

        public int Count
        {
            get { lock (mSinks) { return mSinks.Count; } }
        }

        /// <summary>
        /// Calls pEvent on every advised sink, in the order they were advised.
        /// </summary>
        public void Raise<TSink>(Action<TSink> pEvent)
        {
            List<object> lSinks;
            lock (mSinks)
            {
                lSinks = new List<object>(mSinks.Values);
            }
            foreach (object lSink in lSinks)
            {
                pEvent((TSink)lSink);
            }
        }

        /// <summary>
        /// Takes any object without asking it for the source interface. A COM connection point
        /// refuses a sink that does not implement that interface with CONNECT_E_CANNOTCONNECT.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (mSinks)
            {
                pdwCookie = ++mLastCookie;
                mSinks.Add(pdwCookie, pUnkSink);
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (mSinks)
            {
                if (!mSinks.Remove(dwCookie))
                {
                    throw new COMException("No sink is advised with cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                }
            }
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = mInterface;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = mContainer;
        }

        /// <summary>
        /// Throws here instead of returning an enumerator of the connections.
        /// </summary>
        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }
    }
}
