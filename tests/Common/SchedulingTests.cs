/*
 * Tests that drive the shared Scheduler with real sleeps. One takes a periodic task through start,
 * stop, restart and dispose; another uses second-based schedules with and without the due time
 * passed in. Timings leave slack, so counts are checked against bounds or compared before and
 * after a pause.
 */
using System;
using System.Threading;
using Common.Scheduling;
using Xunit;

namespace Tests.Common
{
    public class SchedulingTests
    {
        [Fact]
        public void PeriodicTaskRunsUntilStoppedOrDisposed()
        {
            int lRuns = 0;
            // First run is 200 ms from now, then one every 200 ms, so at least two runs are
            // expected within 1000 ms.
            IScheduledJob lJob = Scheduler.GetInstance().ScheduleTask(DateTime.Now.AddMilliseconds(200), TimeSpan.FromMilliseconds(200), () => Interlocked.Increment(ref lRuns));
            Assert.True(lJob.IsStarted);
            Thread.Sleep(1000);
            Assert.True(lRuns >= 2, "runs: " + lRuns);

            lJob.Stop();
            Assert.False(lJob.IsStarted);
            // The short pause lets a run already in progress finish before the count is sampled.
            Thread.Sleep(100);
            int lStopped = lRuns;
            Thread.Sleep(500);
            Assert.Equal(lStopped, lRuns);

            lJob.Start();
            Thread.Sleep(500);
            Assert.True(lRuns > lStopped);
            lJob.Dispose();
            Thread.Sleep(100);
            int lDisposed = lRuns;
            Thread.Sleep(500);
            // Start after Dispose must not bring the job back.
            lJob.Start();
            Thread.Sleep(500);
            Assert.Equal(lDisposed, lRuns);
        }

        [Fact]
        public void ScheduledTimeRunsEachSecondAndPassesTheDueTime()
        {
            ManualResetEvent lRan = new ManualResetEvent(false);
            DateTime lDue = DateTime.MinValue;
            using (Scheduler.GetInstance().ScheduleTask<DateTime>(new ScheduledTime(ScheduledTime.EventTimeBase.BySecond, TimeSpan.Zero), t => { lDue = t; lRan.Set(); }))
            {
                Assert.True(lRan.WaitOne(3000));
            }
            Assert.True(Math.Abs((DateTime.Now - lDue).TotalSeconds) < 3);

            ManualResetEvent lPlain = new ManualResetEvent(false);
            // The schedule given as strings: a base name and an offset of half a second.
            using (Scheduler.GetInstance().ScheduleTask(new ScheduledTime("BySecond", "00:00:00.5"), () => lPlain.Set()))
            {
                Assert.True(lPlain.WaitOne(3000));
            }
        }
    }
}
