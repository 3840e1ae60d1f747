/*
 * Wraps a named ThreadPoolMgr so that queued work runs under the principal context of the thread
 * that queued it. ThreadPoolBase supplies the wrapping: it captures Thread.CurrentPrincipal as an
 * IPrincipalContext and runs the callback inside that context's thread guard. CustomThreadPoolImpl
 * exposes two views of the same workers: itself as the Secured view, whose QueueUserWorkItem wraps
 * callbacks, and an UnsafeThreadPoolWrapper as the Unsecured view, which routes everything to the
 * unwrapped queue methods. Disposal can come from Dispose, Close, the finalizer or an application
 * shutdown broadcast; a lock and a flag let only the first of these shut the pool down.
 */
using System;
using System.Threading;
using Common.Controller;
using Common.Logging;
using Common.Utility;


namespace Common.Threading
{
  #region ThreadPoolBase

  public abstract class ThreadPoolBase
  {
    #region utility

    /// <summary>
    /// The context is cloned on the queuing thread when the item is queued, and the worker builds
    /// its guard from that clone rather than from its own Thread.CurrentPrincipal. The using block
    /// disposes the guard even when the callback throws. When the current principal is not an
    /// IPrincipalContext, the callback is returned unchanged.
    /// </summary>
    protected WaitCallback WrappedWaitCallback(WaitCallback pCallBack)
    {
      IPrincipalContext lContext = Thread.CurrentPrincipal as IPrincipalContext;

      if (lContext != null)
      {
        lContext = lContext.Clone() as IPrincipalContext;

        WaitCallback lCallback = pCallBack;
        pCallBack = (pState) =>
          {
            using (IDisposable lGuard = lContext.ConstructThreadGuard())
            {
              lCallback(pState);
            }
          };
      }

      return pCallBack;
    }

    /// <summary>
    /// Same wrapping as WrappedWaitCallback for wait-or-timer callbacks, forwarding the timed-out
    /// flag unchanged.
    /// </summary>
    protected WaitOrTimerCallback WrappedWaitOrTimerCallback(WaitOrTimerCallback pCallBack)
    {
      IPrincipalContext lContext = Thread.CurrentPrincipal as IPrincipalContext;

      if (lContext != null)
      {
        lContext = lContext.Clone() as IPrincipalContext;

        WaitOrTimerCallback lCallback = pCallBack;
        pCallBack = (pState, pTimedOut) =>
          {
            using (IDisposable lGuard = lContext.ConstructThreadGuard())
            {
              lCallback(pState, pTimedOut);
            }
          };
      }

      return pCallBack;
    }
    #endregion
  }
  #endregion

  /// <summary>
  /// custom thread pool with security contexts maintained in a thread safe manner
  /// </summary>
  public class CustomThreadPoolImpl : ThreadPoolBase, IThreadPool, IDisposable
  {
    #region Initialization

    /// <summary>
    /// The constructor chain supplies ThreadPriority.Normal and then pAvailThreadWaitMS = 1 to the
    /// full constructor.
    /// </summary>
    public CustomThreadPoolImpl(IApplicationShutdownBroadcaster pShutdownBroadcaster, string pPoolName, int pNumThreads)
      : this(pShutdownBroadcaster, pPoolName, pNumThreads, ThreadPriority.Normal)
    {
    }

    public CustomThreadPoolImpl(IApplicationShutdownBroadcaster pShutdownBroadcaster, string pPoolName, int pNumThreads, ThreadPriority pThreadPriority)
      : this(pShutdownBroadcaster, pPoolName, pNumThreads, pThreadPriority, 1)
    {
    }

    /// <summary>
    /// Passing a null broadcaster means the pool is not tied to application shutdown and must be
    /// disposed explicitly.
    /// </summary>
    public CustomThreadPoolImpl(string pPoolName, int pNumThreads)
      : this(null, pPoolName, pNumThreads, ThreadPriority.Normal)
    {
    }

    public CustomThreadPoolImpl(string pPoolName, int pNumThreads, ThreadPriority pThreadPriority)
      : this(null, pPoolName, pNumThreads, pThreadPriority)
    {
    }


    /// <summary>
    /// The ThreadPoolMgr is initialized with 0 as its first count, pNumThreads, the priority,
    /// AutoPoolGrowth behaviour and pAvailThreadWaitMS. The broadcaster and handler are both stored
    /// so Dispose can unsubscribe the exact delegate that was added.
    /// </summary>
    public CustomThreadPoolImpl(IApplicationShutdownBroadcaster pShutdownBroadcaster, string pPoolName, int pNumThreads, ThreadPriority pThreadPriority, int pAvailThreadWaitMS)
    {
      OnApplicationShuttingdown lHandler = null;

      mPoolName = pPoolName;
      mThreadPool = new ThreadPoolMgr(pPoolName);
      mThreadPool.Initialize(0, pNumThreads, pThreadPriority, ThreadPoolMgr.ThreadPoolBehaviour.AutoPoolGrowth, pAvailThreadWaitMS);

      if (pShutdownBroadcaster != null)
      {
        // Disposes the pool when the application broadcasts shutdown. Dispose removes the
        // handler, so the broadcaster does not keep a disposed pool reachable.
        pShutdownBroadcaster.ShuttingdownEvent += lHandler = () => this.Dispose();
        mShutdownBroadcaster = pShutdownBroadcaster;
        mShutdownHandler = lHandler;
      }

      // Built last, over this fully constructed instance, so the Unsecured view always points at a
      // pool that is ready.
      mUnsafeThreadPool = new UnsafeThreadPoolWrapper(this);
      cLog.DebugFormat("Thread Pool \"{0}\" started with {1} threads", null, new object[] { pPoolName, pNumThreads });
    }

    /// <summary>
    /// Finalizer path: Dispose(false) only marks the pool disposed, without touching the managed
    /// ThreadPoolMgr or the broadcaster.
    /// </summary>
    ~CustomThreadPoolImpl()
    {
      Dispose(false);
    }

    #endregion

    #region properties

    /// <summary>
    /// Unsecured and Secured round-trip: pool.Unsecured.Secured returns this same pool, so code
    /// holding only IThreadPool can switch between the views.
    /// </summary>
    public IThreadPool Unsecured
    {
      get
      {
        return mUnsafeThreadPool;
      }
    }

    public IThreadPool Secured
    {
      get
      {
        return this;
      }
    }
    #endregion

    #region methods

    #region IThreadPool Members

    /// <summary>
    /// The wrapping runs here, on the caller's thread, which is what lets the queuing thread's
    /// principal be captured.
    /// </summary>
    public virtual bool QueueUserWorkItem(WaitCallback pCallBack)
    {
      return mThreadPool.QueueUserWorkItem(WrappedWaitCallback(pCallBack));
    }

    public virtual bool QueueUserWorkItem(WaitCallback pCallBack, object pState)
    {
      return mThreadPool.QueueUserWorkItem(WrappedWaitCallback(pCallBack), pState);
    }

    /// <summary>
    /// Bypasses the principal wrapping; the callback runs under whatever context the worker thread
    /// already has.
    /// </summary>
    public bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack)
    {
      return mThreadPool.QueueUserWorkItem(pCallBack);
    }

    public bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack, object pState)
    {
      return mThreadPool.QueueUserWorkItem(pCallBack, pState);
    }


    /// <summary>
    /// Registered waits go to the process-wide System.Threading.ThreadPool, not to this pool's
    /// workers, and the callback is passed as given, without principal wrapping.
    /// </summary>
    public RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce)
    {
      return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
    }

    public RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, long millisecondsTimeOutInterval, bool executeOnlyOnce)
    {
      return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
    }

    public RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, TimeSpan timeout, bool executeOnlyOnce)
    {
      return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, timeout, executeOnlyOnce);
    }

    public RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, uint millisecondsTimeOutInterval, bool executeOnlyOnce)
    {
      return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    public void Close()
    {
      Close(false);
    }

    /// <summary>
    /// Once true has been passed, the cancel flag stays set; a later Close(false) does not clear
    /// it.
    /// </summary>
    public void Close(bool pCancelQueuedTasks)
    {
      if (pCancelQueuedTasks)
      {
        Interlocked.Exchange(ref mCancelQueuedTasksOnClose, 1);
      }

      Dispose();
    }

    /// <summary>
    /// Double-checked: the unlocked read skips the lock once disposed, and the recheck inside the
    /// lock lets only one caller do the shutdown. Only pDisposing == true unsubscribes from the
    /// broadcaster and shuts down ThreadPoolMgr, using Shutdown(true) when Close(true) requested
    /// that queued tasks be cancelled. The flag is set and the shutdown logged on both paths.
    /// </summary>
    protected virtual void Dispose(bool pDisposing)
    {
      if (mDisposed == 0)
      {
        lock (mDisposedLock)
        {
          if (mDisposed == 0)
          {
            if (pDisposing)
            {
              if (mShutdownBroadcaster != null)
              {
                // Removes the handler added in the constructor; when disposal is driven by that
                // very event, this detaches the handler during its own broadcast.
                mShutdownBroadcaster.ShuttingdownEvent -= mShutdownHandler;
              }
              if (mCancelQueuedTasksOnClose == 0)
              {
                mThreadPool.Shutdown();
              }
              else
              {
                mThreadPool.Shutdown(true);
              }
            }

            Interlocked.Exchange(ref mDisposed, 1);
            cLog.DebugFormat("Thread Pool \"{0}\" shutdown", null, new object[] { mPoolName });
          }
        }
      }
    }
    #endregion

    #endregion

    #region UnsafeThreadPoolWrapper class

    /// <summary>
    /// wrapper class to provide unsafe thread pool functionality
    /// </summary>
    private class UnsafeThreadPoolWrapper : IThreadPool, IDisposable
    {
      #region Initialization

      /// <summary>
      /// Holds the owning pool as an IThreadPool, and every call is forwarded back to it.
      /// </summary>
      public UnsafeThreadPoolWrapper(IThreadPool pThreadPool)
      {
        mThreadPool = pThreadPool;
      }
      #endregion

      #region properties

      /// <summary>
      /// Explicit implementations, so these members are reachable only through an IThreadPool
      /// reference, which is how the Unsecured property exposes them.
      /// </summary>
      IThreadPool IThreadPool.Unsecured
      {
        get
        {
          return this;
        }
      }

      IThreadPool IThreadPool.Secured
      {
        get
        {
          return mThreadPool;
        }
      }
      #endregion

      #region methods

      #region IThreadPool Members

      /// <summary>
      /// The plain queue call is routed to the owner's UnsecuredQueueUserWorkItem, so work queued
      /// through this view never gets the principal wrapping.
      /// </summary>
      bool IThreadPool.QueueUserWorkItem(WaitCallback pCallBack)
      {
        return mThreadPool.UnsecuredQueueUserWorkItem(pCallBack);
      }

      bool IThreadPool.QueueUserWorkItem(WaitCallback pCallBack, object pState)
      {
        return mThreadPool.UnsecuredQueueUserWorkItem(pCallBack, pState);
      }

      bool IThreadPool.UnsecuredQueueUserWorkItem(WaitCallback pCallBack)
      {
        return mThreadPool.UnsecuredQueueUserWorkItem(pCallBack);
      }

      bool IThreadPool.UnsecuredQueueUserWorkItem(WaitCallback pCallBack, object pState)
      {
        return mThreadPool.UnsecuredQueueUserWorkItem(pCallBack, pState);
      }

      RegisteredWaitHandle IThreadPool.RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce)
      {
        return mThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
      }

      RegisteredWaitHandle IThreadPool.RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, long millisecondsTimeOutInterval, bool executeOnlyOnce)
      {
        return mThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
      }

      RegisteredWaitHandle IThreadPool.RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, TimeSpan timeout, bool executeOnlyOnce)
      {
        return mThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, timeout, executeOnlyOnce);
      }

      RegisteredWaitHandle IThreadPool.RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, uint millisecondsTimeOutInterval, bool executeOnlyOnce)
      {
        return mThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
      }

      /// <summary>
      /// Empty: disposing the Unsecured view leaves the pool running; only the owning pool's
      /// Dispose shuts the workers down.
      /// </summary>
      void IDisposable.Dispose()
      {

      }
      #endregion
      #endregion

      #region data

      private IThreadPool mThreadPool;
      #endregion
    }
    #endregion

    #region data

    private static readonly ILog cLog = LogFactory.GetLogger(typeof(CustomThreadPoolImpl));


    /// <summary>
    /// The actual workers; every queue call in both views ends up here.
    /// </summary>
    private ThreadPoolMgr mThreadPool;

    private string mPoolName;
    /// <summary>
    /// Zero until the first effective Dispose, then 1; read without the lock as the fast-path check
    /// in Dispose(bool).
    /// </summary>
    private int mDisposed;
    private object mDisposedLock = new object();
    private IThreadPool mUnsafeThreadPool;
    /// <summary>
    /// Set to 1 by Close(true); it decides whether Dispose calls Shutdown() or Shutdown(true).
    /// </summary>
    private int mCancelQueuedTasksOnClose;
    private IApplicationShutdownBroadcaster mShutdownBroadcaster;
    private OnApplicationShuttingdown mShutdownHandler;
    #endregion
  }
}
