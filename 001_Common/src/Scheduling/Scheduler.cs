/*
 * Process-wide scheduler reached through GetInstance. Each ScheduleTask call builds a new
 * ScheduleTimer holding one job, wraps it in a ScheduledJob, starts it and returns it. The caller
 * owns the returned job and disposes it to stop and release the timer.
 */
using System;

using Schedule;

namespace Common.Scheduling
{
	public class Scheduler
	{
		protected Scheduler()
		{
		}

		public static Scheduler GetInstance()
		{
			return sScheduler;
		}

		public delegate void ScheduledTaskCallback();
		public delegate void ScheduledTaskCallback<T>(T pState);

		public IScheduledJob ScheduleTask<T>(ScheduledTime pScheduledTime, ScheduledTaskCallback<T> pTaskCallback)
		{
			ScheduleTimer lTimer = new ScheduleTimer();

			lTimer.AddAsyncJob(pScheduledTime.InternalScheduledTime, pTaskCallback);

			IScheduledJob lReturnScheduledJob = new ScheduledJob(lTimer);

			lReturnScheduledJob.Start();

			return lReturnScheduledJob;
		}

		public IScheduledJob ScheduleTask(ScheduledTime pScheduledTime, ScheduledTaskCallback pTaskCallback)
		{
			ScheduleTimer lTimer = new ScheduleTimer();

			lTimer.AddAsyncJob(pScheduledTime.InternalScheduledTime, pTaskCallback);

			IScheduledJob lReturnScheduledJob = new ScheduledJob(lTimer);

			lReturnScheduledJob.Start();

			return lReturnScheduledJob;
		}

		/// <summary>
		/// Uses a SimpleInterval built from the start time and period instead of a ScheduledTime.
		/// </summary>
		public IScheduledJob ScheduleTask(DateTime pStartTime, TimeSpan pPeriod, ScheduledTaskCallback pTaskCallback)
		{
			ScheduleTimer lTimer = new ScheduleTimer();

			lTimer.AddAsyncJob(new SimpleInterval(pStartTime, pPeriod), pTaskCallback);

			IScheduledJob lReturnScheduledJob = new ScheduledJob(lTimer);

			lReturnScheduledJob.Start();

			return lReturnScheduledJob;
		}

		/// <summary>
		/// Created during type initialization. The protected constructor means other code can
		/// create instances only through subclasses.
		/// </summary>
		private static Scheduler sScheduler = new Scheduler();
	}
}
