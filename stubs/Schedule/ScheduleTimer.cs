// Stand-in for the schedule-timer library (namespace Schedule) that Common.Scheduling wraps, which no
// registry here serves: only the members Common.Scheduling calls. It really schedules: while started,
// each job runs on a pool thread at every time its schedule yields.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Schedule
{
    public enum EventTimeBase
    {
        BySecond = 1,
        ByMinute,
        Hourly,
        Daily,
        Weekly,
        Monthly,
    }

    /// <summary>
    /// A schedule: the first time it yields that lies after pTime.
    /// </summary>
    public interface IScheduledItem
    {
        DateTime NextRunTime(DateTime pTime);
    }

    /// <summary>
    /// Runs once every period of the base (a week starts on Sunday, a month on the 1st), at the
    /// offset into that period.
    /// </summary>
    public class ScheduledTime : IScheduledItem
    {
        private readonly EventTimeBase mBase;
        private readonly TimeSpan mOffset;

        public ScheduledTime(EventTimeBase pBase, TimeSpan pOffset)
        {
            mBase = pBase;
            mOffset = pOffset;
        }

        /// <summary>
        /// pBase is a member name of EventTimeBase, pOffset a TimeSpan text.
        /// </summary>
        public ScheduledTime(string pBase, string pOffset)
            : this((EventTimeBase)Enum.Parse(typeof(EventTimeBase), pBase), TimeSpan.Parse(pOffset))
        {
        }

        private DateTime PeriodStart(DateTime pTime)
        {
            switch (mBase)
            {
                case EventTimeBase.BySecond: return new DateTime(pTime.Year, pTime.Month, pTime.Day, pTime.Hour, pTime.Minute, pTime.Second);
                case EventTimeBase.ByMinute: return new DateTime(pTime.Year, pTime.Month, pTime.Day, pTime.Hour, pTime.Minute, 0);
                case EventTimeBase.Hourly: return new DateTime(pTime.Year, pTime.Month, pTime.Day, pTime.Hour, 0, 0);
                case EventTimeBase.Daily: return pTime.Date;
                case EventTimeBase.Weekly: return pTime.Date.AddDays(-(int)pTime.DayOfWeek);
                default: return new DateTime(pTime.Year, pTime.Month, 1);
            }
        }

        private DateTime NextPeriod(DateTime pStart)
        {
            switch (mBase)
            {
                case EventTimeBase.BySecond: return pStart.AddSeconds(1);
                case EventTimeBase.ByMinute: return pStart.AddMinutes(1);
                case EventTimeBase.Hourly: return pStart.AddHours(1);
                case EventTimeBase.Daily: return pStart.AddDays(1);
                case EventTimeBase.Weekly: return pStart.AddDays(7);
                default: return pStart.AddMonths(1);
            }
        }

        public DateTime NextRunTime(DateTime pTime)
        {
            DateTime lStart = PeriodStart(pTime);
            while (lStart + mOffset <= pTime)
            {
                lStart = NextPeriod(lStart);
            }
            return lStart + mOffset;
        }
    }

    /// <summary>
    /// Runs at pStart and then every pPeriod.
    /// </summary>
    public class SimpleInterval : IScheduledItem
    {
        private readonly DateTime mStart;
        private readonly TimeSpan mPeriod;

        public SimpleInterval(DateTime pStart, TimeSpan pPeriod)
        {
            mStart = pStart;
            mPeriod = pPeriod;
        }

        public DateTime NextRunTime(DateTime pTime)
        {
            if (pTime < mStart)
            {
                return mStart;
            }
            return mStart + TimeSpan.FromTicks(((pTime - mStart).Ticks / mPeriod.Ticks + 1) * mPeriod.Ticks);
        }
    }

    /// <summary>
    /// Invokes its jobs while started. A job's DateTime parameter receives the time the run was
    /// due; any other parameter its type's default value.
    /// </summary>
    public class ScheduleTimer : IDisposable
    {
        private class Job
        {
            public IScheduledItem mSchedule;
            public Delegate mJob;
            public ParameterInfo[] mParameters;
            public DateTime mNextRun;
        }

        private readonly List<Job> mJobs = new List<Job>();
        private readonly Timer mTimer;
        private bool mStarted;

        public ScheduleTimer()
        {
            mTimer = new Timer(OnTimer);
        }

        public void AddAsyncJob(IScheduledItem pSchedule, Delegate pJob)
        {
            lock (mJobs)
            {
                mJobs.Add(new Job { mSchedule = pSchedule, mJob = pJob, mParameters = pJob.GetType().GetMethod("Invoke").GetParameters() });
            }
        }

        public void Start()
        {
            lock (mJobs)
            {
                DateTime lNow = DateTime.Now;
                foreach (Job lJob in mJobs)
                {
                    lJob.mNextRun = lJob.mSchedule.NextRunTime(lNow);
                }
                mStarted = true;
                Arm();
            }
        }

        public void Stop()
        {
            lock (mJobs)
            {
                mStarted = false;
                mTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            Stop();
            mTimer.Dispose();
        }

        // Called with mJobs locked: wakes the timer at the earliest due run.
        private void Arm()
        {
            if (!mStarted || mJobs.Count == 0)
            {
                return;
            }
            DateTime lNext = DateTime.MaxValue;
            foreach (Job lJob in mJobs)
            {
                if (lJob.mNextRun < lNext)
                {
                    lNext = lJob.mNextRun;
                }
            }
            long lDue = Math.Max(0, (long)(lNext - DateTime.Now).TotalMilliseconds);
            mTimer.Change(lDue, Timeout.Infinite);
        }

        private void OnTimer(object pState)
        {
            lock (mJobs)
            {
                if (!mStarted)
                {
                    return;
                }
                DateTime lNow = DateTime.Now;
                foreach (Job lJob in mJobs)
                {
                    if (lJob.mNextRun <= lNow)
                    {
                        Delegate lDelegate = lJob.mJob;
                        object[] lArgs = Arguments(lJob.mParameters, lJob.mNextRun);
                        ThreadPool.QueueUserWorkItem(delegate { lDelegate.DynamicInvoke(lArgs); });
                        lJob.mNextRun = lJob.mSchedule.NextRunTime(lNow);
                    }
                }
                Arm();
            }
        }

        private static object[] Arguments(ParameterInfo[] pParams, DateTime pDue)
        {
            object[] lArgs = new object[pParams.Length];
            for (int i = 0; i < pParams.Length; i++)
            {
                Type lType = pParams[i].ParameterType;
                if (lType == typeof(DateTime))
                {
                    lArgs[i] = pDue;
                }
                else if (lType.IsValueType)
                {
                    lArgs[i] = Activator.CreateInstance(lType);
                }
            }
            return lArgs;
        }
    }
}
