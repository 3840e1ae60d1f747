/*
 * Tests the custom thread pools, the pool manager, the reader-writer lock guard and the thread
 * principal guard. RunAndGetPrincipal queues one callback through whichever queue method it is
 * given, then waits up to five seconds. The callback records the worker's principal name and
 * thread name joined by "@", so one string shows both which identity the work ran under and which
 * pool ran it. Broadcaster lets a test raise the shutdown event by hand, after which the pool must
 * refuse new work. Facts that set Thread.CurrentPrincipal restore the previous principal in
 * finally, so other tests on the thread are unaffected.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using Common.Controller;
using Common.Threading;
using Xunit;

namespace Tests.Common
{
    // A caller's principal that the pools carry to the work.
    public class TestPrincipalContext : GenericPrincipal, IPrincipalContext
    {
        /// <summary>
        /// Has no roles and never reports full authorization; Clone gives a new instance carrying
        /// the same name.
        /// </summary>
        public TestPrincipalContext(string pName) : base(new GenericIdentity(pName), new string[0]) { }
        public bool IsFullyAuthorized() { return false; }
        /// <summary>
        /// Wraps this principal in the same ThreadPrincipalGuard that the last fact checks.
        /// </summary>
        public IDisposable ConstructThreadGuard() { return new ThreadPrincipalGuard(this); }
        public object Clone() { return new TestPrincipalContext(Identity.Name); }
    }

    public class ThreadingTests
    {
        private class Broadcaster : IApplicationShutdownBroadcaster
        {
            /// <summary>
            /// Subscriptions to the intending-to-shutdown event are ignored; Shutdown raises
            /// ShuttingdownEvent directly for its subscribers, here the pool built on this
            /// broadcaster.
            /// </summary>
            public event OnApplicationIntendsToShutdown IntendingToShutdownEvent { add { } remove { } }
            public event OnApplicationShuttingdown ShuttingdownEvent;
            public void Shutdown() { ShuttingdownEvent(); }
        }

        private static string RunAndGetPrincipal(Func<WaitCallback, bool> pQueue)
        {
            string lName = null;
            ManualResetEvent lDone = new ManualResetEvent(false);
            // Assert.True on the queue call checks that the work was accepted; the five-second
            // wait below makes a callback that never runs fail the test instead of hanging it.
            Assert.True(pQueue(s => { lName = Thread.CurrentPrincipal.Identity.Name + "@" + Thread.CurrentThread.Name; lDone.Set(); }));
            Assert.True(lDone.WaitOne(5000));
            return lName;
        }

        [Fact]
        public void CustomThreadPoolCarriesTheQueuingPrincipal()
        {
            IPrincipal lPrevious = Thread.CurrentPrincipal;
            Broadcaster lBroadcaster = new Broadcaster();
            CustomThreadPoolImpl lPool = new CustomThreadPoolImpl(lBroadcaster, "Custom", 2);
            try
            {
                Thread.CurrentPrincipal = new TestPrincipalContext("caller");
                // The trailing space means the worker's thread name must start with the pool name
                // "Custom" followed by a space, and the secured queue runs the work as the caller.
                Assert.StartsWith("caller@Custom ", RunAndGetPrincipal(lPool.QueueUserWorkItem));
                // The Unsecured queue of the same pool runs the work under a system identity
                // instead of the caller's.
                Assert.StartsWith("SYSTEM/FullAuthoritySystemIdentity@Custom", RunAndGetPrincipal(lPool.Unsecured.QueueUserWorkItem));
                // The default secured pool also carries the caller's principal; its thread name is
                // not checked.
                Assert.StartsWith("caller@", RunAndGetPrincipal(DefaultThreadPool.SecuredThreadPool.QueueUserWorkItem));
            }
            finally
            {
                Thread.CurrentPrincipal = lPrevious;
            }
            // Raising shutdown after the principal is restored must close the pool, so queueing
            // then returns false.
            lBroadcaster.Shutdown();
            Assert.False(lPool.QueueUserWorkItem(s => { }));
        }

        [Fact]
        public void CloseWithCancelDropsQueuedWork()
        {
            // With one thread, the first item blocks on lRelease, so the second item is still
            // waiting in the queue when Close(true) is called.
            CustomThreadPoolImpl lPool = new CustomThreadPoolImpl("Closing", 1);
            ManualResetEvent lRelease = new ManualResetEvent(false);
            int lLaterRuns = 0;
            lPool.QueueUserWorkItem(s => lRelease.WaitOne(5000));
            lPool.QueueUserWorkItem(s => Interlocked.Increment(ref lLaterRuns));
            // The release comes from the system thread pool after 300 ms, so the blocking item
            // ends by itself while Close(true) is in progress.
            ThreadPool.QueueUserWorkItem(s => { Thread.Sleep(300); lRelease.Set(); });
            lPool.Close(true);
            // Zero runs shows that Close(true) discarded the queued item instead of running it.
            Assert.Equal(0, lLaterRuns);
            Assert.False(lPool.QueueUserWorkItem(s => { }));
        }

        [Fact]
        public void ThreadPoolMgrSizesGrowsAndSetsPriorityPerTask()
        {
            ThreadPoolMgr lAuto = new ThreadPoolMgr("Auto");
            // With these zero arguments and AutoPoolGrowth, the maximum is expected to be
            // ProcessorCount times 25, for example 100 on four cores.
            lAuto.Initialize(0, 0, ThreadPriority.Normal, ThreadPoolMgr.ThreadPoolBehaviour.AutoPoolGrowth, 1);
            Assert.Equal(Environment.ProcessorCount * 25, lAuto.GetMaxThreads());
            ManualResetEvent lRelease = new ManualResetEvent(false);
            CountdownEvent lStarted = new CountdownEvent(2);
            lAuto.QueueUserWorkItem(s => { lStarted.Signal(); lRelease.WaitOne(5000); });
            lAuto.QueueUserWorkItem(s => { lStarted.Signal(); lRelease.WaitOne(5000); });
            // Each item signals before it blocks, so both signals arriving means two threads are
            // running at once, which the active count of 2 then confirms.
            Assert.True(lStarted.Wait(5000));
            Assert.Equal(2, lAuto.GetActiveThreads());
            lRelease.Set();
            lAuto.Shutdown();
            Assert.True(lAuto.IsShutDown());

            ThreadPoolMgr lManual = new ThreadPoolMgr("Manual");
            // With ManualPoolGrowth no work runs until GrowPool is called; the failed 300 ms wait
            // and the active count of 0 confirm this.
            lManual.Initialize(0, 2, ThreadPriority.Normal, ThreadPoolMgr.ThreadPoolBehaviour.ManualPoolGrowth, 1);
            List<ThreadPriority> lPriorities = new List<ThreadPriority>();
            CountdownEvent lDone = new CountdownEvent(2);
            lManual.QueueUserWorkItem(s => { lPriorities.Add(Thread.CurrentThread.Priority); lDone.Signal(); }, ThreadPriority.BelowNormal);
            lManual.QueueUserWorkItem(s => { lPriorities.Add(Thread.CurrentThread.Priority); lDone.Signal(); });
            Assert.False(lDone.Wait(300));
            Assert.Equal(0, lManual.GetActiveThreads());
            // GrowPool adds one thread, which runs both items in queue order, so the
            // unsynchronized list is never written concurrently.
            Assert.Equal(1, lManual.GrowPool());
            Assert.True(lDone.Wait(5000));
            // The first item ran at its own BelowNormal priority and the second at the pool's
            // Normal priority on the same thread, so priority is set for each task.
            Assert.Equal(new[] { ThreadPriority.BelowNormal, ThreadPriority.Normal }, lPriorities.ToArray());
            lManual.Shutdown();
        }

        [Fact]
        public void ReaderWriterLockGuardUpgradesAndGivesTheReadLockBack()
        {
            ReaderWriterLock lLock = new ReaderWriterLock();
            // The reader lock is taken first; the writing guard inside must upgrade it and, on
            // disposal, give the read lock back rather than release it.
            using (new ReaderWriterLockGuard(lLock, ReaderWriterLockGuard.LockType.ForReading))
            {
                using (new ReaderWriterLockGuard(lLock, ReaderWriterLockGuard.LockType.ForWriting))
                {
                    Assert.True(lLock.IsWriterLockHeld);
                }
                Assert.False(lLock.IsWriterLockHeld);
                // A guard of the default lock type, created and disposed at once, must leave the
                // outer read lock in place.
                new ReaderWriterLockGuard(lLock).Dispose();
                Assert.True(lLock.IsReaderLockHeld);
            }
            Assert.False(lLock.IsReaderLockHeld);
        }

        [Fact]
        public void ThreadPrincipalGuardRestoresThePreviousPrincipal()
        {
            IPrincipal lPrevious = Thread.CurrentPrincipal;
            // On disposal the guard must put back the exact previous principal object, as
            // Assert.Same checks, and constructing it with null throws InvalidOperationException.
            using (ThreadPrincipalGuard.ConstructGuard(new TestPrincipalContext("guarded")))
            {
                Assert.Equal("guarded", Thread.CurrentPrincipal.Identity.Name);
            }
            Assert.Same(lPrevious, Thread.CurrentPrincipal);
            Assert.Throws<InvalidOperationException>(() => new ThreadPrincipalGuard(null));
        }
    }
}
