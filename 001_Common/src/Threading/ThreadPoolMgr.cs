using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using Common.Logging;
using Common.Security;
using Common.Utility;

namespace Common.Threading
{
	/// <summary>
	/// Fixed-size pool of dedicated threads fed from a single queue. All worker threads are created
	/// in Initialize, but only the first MinThreads are started; the rest are started later by
	/// GrowPool.
	/// </summary>
	public class ThreadPoolMgr
	{
		private static readonly ILog cLog = LogFactory.GetLogger(typeof(ThreadPoolMgr));

		// Max number of threads per processor
		private const int cMaxThreadsPerProcessor = 25;

		/// <summary>
		/// AutoPoolGrowth starts extra created threads when a queued task finds no idle worker;
		/// ManualPoolGrowth leaves growth to explicit GrowPool calls.
		/// </summary>
		public enum ThreadPoolBehaviour
		{
			ManualPoolGrowth,
			AutoPoolGrowth
		}

		// Alert me that the backlog total exceeds this threshold
		private const int cMaximumWarningBacklogTotal = 50000;

		// Alert me that the backlog total exceeds this threshold
		private const int cMaximumErrorBacklogTotal = 1000000;

		// Log no more frequent than this threshold
		private const int cMaximumBacklogWarningLogInterval = 10000;

		// Last time TickCount value logged a backlog warning message
		int mLastBacklogWarningLogTickValue = 0;

		// Active threads
		ArrayList mThreadCol;

		// Need work signal
		Semaphore mNeedWorkThread;

        // Available work signal
        Semaphore mAvailWorkThread;

        // Exit signal
        ManualResetEvent mExitEvent;


        // Task Queue
        private Queue mTaskQueue;

		// Count of active threads
		private int mActiveThreadCount;

		// Thread Group Name (Optional for logging)
		string mThreadGroupName;

        /// <summary>
        /// Queueing goes through this delegate so the strategy (plain, growing, or refusing after
        /// shutdown) can be swapped at run time with Interlocked.Exchange.
        /// </summary>
        private delegate bool QueueUserWorkItemDel(WaitCallback pCallback, object pState, ThreadPriority pPriority, bool pSetPriority);

        // Queue delegate 
        // Changing implementation to handle thread growth
        private QueueUserWorkItemDel mQueueUserWorkItemDel;

        // Number of miliseconds to wait for an available thread
        private int mAvailThreadWaitMS;

        // System Information 
        private readonly static SystemInfoGetter sInfo = new SystemInfoGetter();

		//---
		class SystemInfoGetter
		{
			public SYSTEM_INFO mInfo;

			public SystemInfoGetter()
			{
				Util.GetSystemInfo(ref mInfo);
			}
		}

//----

public ThreadPoolMgr() : this(null)
{
}

public ThreadPoolMgr(
	string pThreadGroupName
	)
{
	mThreadGroupName = pThreadGroupName;

	mThreadCol = new ArrayList();

	mTaskQueue = new System.Collections.Queue();

	// Counts queued tasks and shutdown wake-ups; each Release lets exactly one worker pass its
	// wait.
	mNeedWorkThread = new Semaphore( 0, int.MaxValue );

    // Released by idle workers only while the growth strategy is active, so queueing can tell
    // whether a thread was free.
    mAvailWorkThread = new Semaphore(0, int.MaxValue);

    mExitEvent = new ManualResetEvent(false);

	mActiveThreadCount = 0;

    mQueueUserWorkItemDel = QueueUserWorkItemImpl;

    mAvailThreadWaitMS = 0;
}

/// <summary>
/// The finalizer cancels pending tasks and joins the workers, so a pool that is never shut down
/// blocks finalization until its workers exit.
/// </summary>
~ThreadPoolMgr()
{
	// If we're going to shutdown the threads, we might as well 
	// cancel any pending tasks
	Shutdown(true);
}

//----

public void Initialize(
	int pMaxThreads
	)
{
	Initialize(0, pMaxThreads, ThreadPriority.Normal);
}

//----
public void Initialize(
	int pMinThreads,
	int pMaxThreads
	)
{
	Initialize(pMinThreads, pMaxThreads, ThreadPriority.Normal);
}

public void Initialize(
    int pMinThreads,
	int pMaxThreads,
	ThreadPriority pPriority
	)
{
    Initialize(pMinThreads, pMaxThreads, pPriority, ThreadPoolBehaviour.AutoPoolGrowth);
}

public void Initialize(
    int pMinThreads,
    int pMaxThreads,
    ThreadPriority pPriority,
    ThreadPoolBehaviour pBehaviour
    )
{
    Initialize(pMinThreads, pMaxThreads, pPriority, pBehaviour, 1);
}

public void Initialize(
    int pMinThreads,
    int pMaxThreads,
    ThreadPriority pPriority,
    ThreadPoolBehaviour pBehaviour,
    int pAvailThreadWaitMS
    )
{

    // Zero means size by processor count, e.g. 4 processors give 4 * 25 = 100 threads.
    if (pMaxThreads == 0)
        pMaxThreads = (int)(sInfo.mInfo.dwNumberOfProcessors * cMaxThreadsPerProcessor);
    // Growth is only wired up when there is room to grow; with MinThreads >= MaxThreads the plain
    // strategy stays.
    if (pBehaviour == ThreadPoolBehaviour.AutoPoolGrowth && pMinThreads < pMaxThreads)
        mQueueUserWorkItemDel = QueueUserWorkItemImplWithGrowth;
    mAvailThreadWaitMS = pAvailThreadWaitMS;

    lock (mThreadCol)
    {
        // Add the workers to the thread collection.
        for (int i = 0; i < pMaxThreads; i++)
        {
            // Threads are created here but not started, so unstarted workers still count toward
            // GetMaxThreads.
            mThreadCol.Add(new ThreadPoolThread(this));
        }
    }

    int lThreadCtr = 0;

	// Start the workers, do not exceed the MinThreads count!
	foreach (ThreadPoolThread lThread in mThreadCol)
       {
		lThread.Priority = pPriority;

		// Only the first MinThreads workers start now; with MinThreads 0 no worker runs until
		// GrowPool is called.
		if (lThreadCtr < pMinThreads)
       	{
   		lThread.Start();
			Interlocked.Increment(ref mActiveThreadCount);
       	}

		lThreadCtr++;
	}

}

//---

// Grow the pool. Caller can determine amount of growth, or allow this class to 
// calc the amount.
public int GrowPool()
{
	return GrowPool(1);
}

public int GrowPool(
	int pGrowthIncrement
	)
{
	int lNumThreadsAdded = 0;

	// Grow the pool - Only if below Max Threads allowed
	if (mActiveThreadCount < GetMaxThreads())
	{
		// No new workers once shutdown has been signalled.
		if (mExitEvent.WaitOne(0,false))
		{
			return 0;
		}

		lock (mThreadCol)
		{
			// Workers are started in list order, so mActiveThreadCount is also the index of the
			// next unstarted worker; growth stops at the list end even if the increment is larger.
			while ((pGrowthIncrement-- > 0) && (mActiveThreadCount < mThreadCol.Count))
			{
				((ThreadPoolThread)mThreadCol[mActiveThreadCount]).Start();
        			Interlocked.Increment(ref mActiveThreadCount);
				lNumThreadsAdded++;
			}
		}

	}

	return lNumThreadsAdded;
}
//----

public int GetActiveThreads()
{
	return mActiveThreadCount;
}

public int GetMaxThreads()
{
	lock (mThreadCol)
	{
	return mThreadCol.Count;
	}
}

//----

public bool IsShutDown()
{
    // A zero timeout only tests the exit event without blocking.
    if ( mExitEvent.WaitOne(0,false) )
    {
        return true;
    }

	return false;
}

//----

public void Shutdown() 
{ 
	// Default to not canceling queued tasks
	Shutdown(false); 
}

/// <summary>
/// Order matters: the exit event is set before workers are woken so a woken worker that finds an
/// empty queue sees shutdown and leaves its loop.
/// </summary>
public void Shutdown(bool pCancelQueuedTasks)
{
    // Do not shutdown multiple times.
    if (IsShutDown())
    {
        return;
    }

	if (cLog.IsDebugEnabled) cLog.Debug("Shutting down");

	// Signal shutdown
    mExitEvent.Set();

    // Capture the current queue delegate, an then 
    // replace it with a null implementation so no more tasks
    // are queued
    QueueUserWorkItemDel lCurrentQueueDel = mQueueUserWorkItemDel;
    // After this swap, queue calls return false and enqueue nothing, because the exit event is
    // already set.
    Interlocked.Exchange(ref mQueueUserWorkItemDel,
        new QueueUserWorkItemDel(
            (WaitCallback pCallback, object pState, ThreadPriority pPriority, bool pSetPriority) =>
            {
                if (IsShutDown())
                {
                    // No more tasks are allowed to be queued after you call Shutdown.
                    return false;
                }
                lCurrentQueueDel(pCallback, pState, pPriority, pSetPriority);
                return true;
            }
        )
    );

    // Without cancelling, workers keep draining the queue, since each still dequeues while tasks
    // remain before checking the exit event.
    if (pCancelQueuedTasks)
    {
        // Easy, clear the Q
        lock (mTaskQueue)
        {
            mTaskQueue.Clear();
        }
    }

    lock (mThreadCol)
    {
    }

    // Release the semaphores so that waiting workers no longer wait
	for (int i = 0; i < GetActiveThreads(); i++)
	{
		mNeedWorkThread.Release();
	}

    // Remove the workers from the pool. Joins.
	foreach (ThreadPoolThread lWorker in mThreadCol)
	{
        // Join skips threads that were never started, so unstarted workers do not block shutdown.
        lWorker.Join();
    }

	if (cLog.IsDebugEnabled) cLog.Debug("Shutdown successful");
}

//----

public bool QueueUserWorkItem(
	System.Threading.WaitCallback pCallback
	)
{
    return QueueUserWorkItem(pCallback, null, ThreadPriority.Normal, false);
} 

public bool QueueUserWorkItem(
    System.Threading.WaitCallback pCallback,
    ThreadPriority pPriority
    )
{
    return QueueUserWorkItem(pCallback, null, pPriority, true);
}

public bool QueueUserWorkItem(
	System.Threading.WaitCallback pCallback, 
	object pState
	)
{
 return QueueUserWorkItem(pCallback, pState, ThreadPriority.Normal, false);
} 

public bool QueueUserWorkItem(
    System.Threading.WaitCallback pCallback,
    object pState,
    ThreadPriority pPriority
    )
{
    return QueueUserWorkItem(pCallback, pState, pPriority, true);
}


protected bool QueueUserWorkItem(
    System.Threading.WaitCallback pCallback,
    object pState,
    ThreadPriority pPriority,
    bool pSetPriority
    )
{
    return mQueueUserWorkItemDel(
        pCallback,
        pState,
        pPriority,
        pSetPriority
        );
}


private bool QueueUserWorkItemImpl(
	System.Threading.WaitCallback pCallback,
	object pState,
	ThreadPriority pPriority,
	bool pSetPriority
	)
{

	if (cLog.IsDebugEnabled) cLog.Debug("QueueUserWorkItemImpl() queueing a task");


    int lBacklogTotal;

    // Queue it
    lock (mTaskQueue)
    {
        mTaskQueue.Enqueue(new WaitCallbackData(pCallback, pState, pPriority, pSetPriority));
        lBacklogTotal = mTaskQueue.Count;
    }

    // Set the signal, a thread will de-queue it.
    mNeedWorkThread.Release();
    // The count was read inside the lock, so it reflects the backlog right after this enqueue.
    BacklogTotalVerify(lBacklogTotal);

    return true;
}

private bool QueueUserWorkItemImplWithGrowth(
    System.Threading.WaitCallback pCallback,
    object pState,
    ThreadPriority pPriority,
    bool pSetPriority
    )
{

    if (cLog.IsDebugEnabled) cLog.Debug("QueueUserWorkItemImplWithGrowth() queueing a task");

    int lBacklogTotal;
    
    // Queue it
    lock (mTaskQueue)
    {
        mTaskQueue.Enqueue(new WaitCallbackData(pCallback, pState, pPriority, pSetPriority));
        lBacklogTotal = mTaskQueue.Count;
    }

    // Set the Work signal, a thread will de-queue it.
    mNeedWorkThread.Release();

    // Wait for an available thread
    if (!mAvailWorkThread.WaitOne(mAvailThreadWaitMS, false))
    {
        // Failed, no available thread. If that can't or doesn't grow, 
        // use the alt implementation going forward, unless Shutdown has replaced the growth
        // delegate meanwhile.
        QueueUserWorkItemDel lCurrentQueueDel = mQueueUserWorkItemDel;
        if (GrowPool() <= 0 && lCurrentQueueDel == new QueueUserWorkItemDel(QueueUserWorkItemImplWithGrowth))
        {
            Interlocked.CompareExchange(ref mQueueUserWorkItemDel, QueueUserWorkItemImpl, lCurrentQueueDel);
        }
    }

    BacklogTotalVerify(lBacklogTotal);

    return true;
}

private void BacklogTotalVerify(int pBacklogTotal)
{
    // Two levels: at 1,000,000 or more queued an error is logged, at 50,000 or more a warning;
    // either is logged at most once per 10,000 ms.
    if (pBacklogTotal >= cMaximumErrorBacklogTotal)
    {
        int lCurrentTicks = Environment.TickCount;
        // Subtracting TickCount values keeps the interval check working when the counter wraps
        // past int.MaxValue.
        if (lCurrentTicks - mLastBacklogWarningLogTickValue > cMaximumBacklogWarningLogInterval)
        {
            Interlocked.Exchange(ref mLastBacklogWarningLogTickValue, lCurrentTicks);
            cLog.ErrorFormat("Custom Thread Pool {0} queued backlog total of {1} exceeds {2} tasks", null, mThreadGroupName, pBacklogTotal, cMaximumErrorBacklogTotal);
        }
    }
    else if (pBacklogTotal >= cMaximumWarningBacklogTotal)
    {
        int lCurrentTicks = Environment.TickCount;
        if (lCurrentTicks - mLastBacklogWarningLogTickValue > cMaximumBacklogWarningLogInterval)
        {
            Interlocked.Exchange(ref mLastBacklogWarningLogTickValue, lCurrentTicks);
            cLog.WarnFormat("Custom Thread Pool {0} queued backlog total of {1} exceeds {2} tasks", null, mThreadGroupName, pBacklogTotal, cMaximumWarningBacklogTotal);
        }
    }
}

    /// <summary>
    /// One pool worker: a dedicated thread that waits for the queue signal, runs one task at a time
    /// and exits when shutdown is seen with an empty queue.
    /// </summary>
    class ThreadPoolThread
    {
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(ThreadPoolThread));

        private Thread mThread;

        private ThreadPoolMgr mMgr;

        public ThreadPoolThread(ThreadPoolMgr pMgr)
        {
            mMgr = pMgr;

            mThread = new Thread(this.ThreadMain);
            // Must hold before any COM use on the thread, so it is set before the thread starts.
            mThread.SetApartmentState(ApartmentState.MTA);

            if (pMgr.mThreadGroupName != null &&
                pMgr.mThreadGroupName.Length > 0)
            {
                // ManagedThreadId is already assigned before start, so names read like "Group 12".
                mThread.Name =
                    pMgr.mThreadGroupName + " " +
                    mThread.ManagedThreadId.ToString();
            }
        }

        public Thread ThisThread
        {
            get
            {
                return mThread;
            }
        }

        public ThreadPriority Priority
        {
            get
            {
                return mThread.Priority;
            }
            set
            {
                mThread.Priority = value;
            }
        }

        public void Start()
        {
            // Suppressing flow keeps the starter's execution context (such as its principal) from
            // leaking into a long-lived worker; the guard undoes the suppression even if Start
            // throws.
            if (!ExecutionContext.IsFlowSuppressed())
            {
                // suppress the flow from the current context to the new thread.
                // the new thread will get its custom thread pool's default context.

                AsyncFlowControl lFlowControl = ExecutionContext.SuppressFlow();
                using (OperationScopeGuard lGuard = new OperationScopeGuard(() => lFlowControl.Undo()))
                {
                    mThread.Start();
                }
            }
            else
            {
                // flow is already suppressed.
                mThread.Start();
            }
        }

        public void Join()
        {
            if (mThread.IsAlive)
            {
                mThread.Join();
            }
        }

        public void Join(int pMilliseconds)
        {
            mThread.Join(pMilliseconds);
        }

        //---

        public void ThreadMain()
        {
            try
            {


				if (cLog.IsDebugEnabled) cLog.Debug("ThreadMain() starting Thread Pool thread");

                bool lFirst = true;
                bool lKeepWorking = true;
                WaitCallbackData lTask;
                ThreadPriority lTaskPriority;

                // Every task on this worker runs under the default full-authority principal,
                // whatever the queuer's identity.
                using (ThreadPrincipalGuard lThreadPrincipalGuard = new ThreadPrincipalGuard(DefaultFullAuthorityPrincipalContext.GetInstance()))
                {
                    // sleep until notified of work
                    do
                    {
                        try
                        {
                            lKeepWorking = true;

                            lTask = null;

                            // Signal that this thread is now available.
                            if (!lFirst)
                            {
                                // Availability is only signalled after the first task, and only
                                // under the growth strategy; otherwise nobody waits on
                                // mAvailWorkThread and its count would build up.
                                if (mMgr.mQueueUserWorkItemDel == new QueueUserWorkItemDel(mMgr.QueueUserWorkItemImplWithGrowth))
                                {

                                    if (cLog.IsDebugEnabled) cLog.Debug("ThreadMain() signalling Available Thread");

                                    // For most apps this work around is OK since they 
                                    // have plenty of tasks to work with. For apps that have few tasks 
                                    // but a LOT of threads, we pool must grow automatically or it won't.
                                    mMgr.mAvailWorkThread.Release();
                                }
                            }

                            // Wait for a task.
                            mMgr.mNeedWorkThread.WaitOne();
                            lFirst = false;

                            // Do the work if any.
                            lock (mMgr.mTaskQueue)
                            {
                                // A wake-up can arrive without a task (shutdown release, or a
                                // cancelled queue), so an empty queue is normal here.
                                if (mMgr.mTaskQueue.Count > 0)
                                {
                                    lTask = mMgr.mTaskQueue.Dequeue() as WaitCallbackData;
                                }
                            }

                            if (lTask != null)
                            {
                                lTaskPriority = ThreadPriority.Normal;
                                try
                                {
                                    if (lTask.mSetPriority)
                                    {
                                        lTaskPriority = Thread.CurrentThread.Priority;
                                        Thread.CurrentThread.Priority = lTask.mPriority;
                                    }

                                    // Process the task

                                    if (cLog.IsDebugEnabled) cLog.Debug("Dequeued a task");

                                    lTask.mCallback(lTask.mState);
                                }
                                finally
                                {
                                    // The previous priority is restored even if the callback
                                    // throws, so one task's priority does not carry to the next.
                                    if (lTask.mSetPriority)
                                    {
                                        Thread.CurrentThread.Priority = lTaskPriority;
                                    }
                                }
                            }
                            // Shutting down
                            else if (mMgr.mExitEvent.WaitOne(0, false))
                            {
                                lKeepWorking = false;
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failing task is logged and the worker keeps running; it only exits
                            // if shutdown has been signalled.
                            cLog.Error("Exception processing a task", ex);

                            // Ensure we can exit if Shutdown was called
                            if (mMgr.IsShutDown())
                            {
                                lKeepWorking = false;
                            }
                        }
                    } while (lKeepWorking);
                }
            }
            catch (Exception ex)
            {
                cLog.Error("ThreadMain() exception", ex);
            }
        }
    }

    //---

    private class WaitCallbackData
    {
        public WaitCallback mCallback;
        public object mState;
        public ThreadPriority mPriority;
        public bool mSetPriority;

        public WaitCallbackData(
            WaitCallback pCallback,
            object pState,
            ThreadPriority pPriority,
            bool pSetPriority)
        {
            mCallback = pCallback;
            mState = pState;
            mPriority = pPriority;
            mSetPriority = pSetPriority;
        }
    }
}

//---
}
