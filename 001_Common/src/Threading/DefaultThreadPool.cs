/*
 * Provides two process-wide IThreadPool singletons over the .NET ThreadPool: an unsecured one that
 * passes callbacks straight through, and a secured one that wraps callbacks before queueing or
 * registering them. DefaultThreadPoolImpl forwards every call to System.Threading.ThreadPool.
 * DefaultFlowThreadPoolImpl overrides the virtual members to pass the callback through
 * WrappedWaitCallback or WrappedWaitOrTimerCallback and then calls the base. Both implementations
 * return the same two static instances from Unsecured and Secured, so a caller can switch pools
 * from either object.
 */
using System;
using System.Threading;
namespace Common.Threading
{
    public static class DefaultThreadPool
    {        
        /// <summary>
        /// Created when the type is first initialized and shared by every caller.
        /// </summary>
        static DefaultThreadPoolImpl sDefaultThreadPool = new DefaultThreadPoolImpl();
        public static IThreadPool UnsecuredThreadPool
        {
            get
            {
                return sDefaultThreadPool;
            }
        }

        /// <summary>
        /// The secured pool is an instance of the subclass, so it inherits every member it does not
        /// override.
        /// </summary>
        static DefaultFlowThreadPoolImpl sDefaultFlowThreadPool = new DefaultFlowThreadPoolImpl();
        public static IThreadPool SecuredThreadPool
        {
            get
            {
                return sDefaultFlowThreadPool;
            }
        }

    }
    internal class DefaultThreadPoolImpl : ThreadPoolBase, IThreadPool
    {
        #region implementing the interface IThreadPool
        /// <summary>
        /// Both properties return the shared statics rather than this instance, so the secured
        /// pool's Unsecured yields the plain singleton.
        /// </summary>
        public IThreadPool Unsecured
        {
            get
            {
                return DefaultThreadPool.UnsecuredThreadPool;
            }
        }

        public IThreadPool Secured
        {
            get
            {
                return DefaultThreadPool.SecuredThreadPool;
            }
        }

        /// <summary>
        /// Virtual so the secured subclass can replace the callback before it reaches ThreadPool.
        /// </summary>
        public virtual bool QueueUserWorkItem(WaitCallback pCallBack)
        {
            return ThreadPool.QueueUserWorkItem(pCallBack);
        }

        public virtual bool QueueUserWorkItem(WaitCallback pCallBack, object pState)
        {
            return ThreadPool.QueueUserWorkItem(pCallBack, pState);
        }

        /// <summary>
        /// Not virtual and not overridden below, so calling it on the secured pool still queues the
        /// callback unwrapped.
        /// </summary>
        public bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack)
        {
            return ThreadPool.QueueUserWorkItem(pCallBack);
        }

        public bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack, object pState)
        {
            return ThreadPool.QueueUserWorkItem(pCallBack, pState);
        }

        /// <summary>
        /// The four overloads differ only in how the timeout is given, and each maps to the
        /// ThreadPool overload of the same shape.
        /// </summary>
        public virtual RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
        }

        public virtual RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, long millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
        }

        public virtual RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, TimeSpan timeout, bool executeOnlyOnce)
        {
            return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, timeout, executeOnlyOnce);
        }

        public virtual RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, uint millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
        }

        /// <summary>
        /// Nothing is released here, because the pools are shared statics over the process thread
        /// pool.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

    }
    /// <summary>
    /// Changes only the virtual queueing and registration paths, and passes the state object and
    /// timeouts along unchanged.
    /// </summary>
    internal class DefaultFlowThreadPoolImpl : DefaultThreadPoolImpl
    {
        public override bool QueueUserWorkItem(WaitCallback pCallBack)
        {
            // The callback is swapped for its wrapped form before the base method hands it to
            // ThreadPool.
            return base.QueueUserWorkItem(WrappedWaitCallback(pCallBack));
        }

        public override bool QueueUserWorkItem(WaitCallback pCallBack, object pState)
        {
            return base.QueueUserWorkItem(WrappedWaitCallback(pCallBack), pState);
        }

        public override RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            // Only the delegate is replaced, so the state still reaches the wrapped callback as
            // before.
            return base.RegisterWaitForSingleObject(waitObject, WrappedWaitOrTimerCallback(callBack), state, millisecondsTimeOutInterval, executeOnlyOnce);
        }

        public override RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, long millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            return base.RegisterWaitForSingleObject(waitObject, WrappedWaitOrTimerCallback(callBack), state, millisecondsTimeOutInterval, executeOnlyOnce);
        }

        public override RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, TimeSpan timeout, bool executeOnlyOnce)
        {
            return base.RegisterWaitForSingleObject(waitObject, WrappedWaitOrTimerCallback(callBack), state, timeout, executeOnlyOnce);
        }

        public override RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, uint millisecondsTimeOutInterval, bool executeOnlyOnce)
        {
            return base.RegisterWaitForSingleObject(waitObject, WrappedWaitOrTimerCallback(callBack), state, millisecondsTimeOutInterval, executeOnlyOnce);
        }
    }
}
