/*
 * Wraps one ScheduleTimer as a job that can be started, stopped and disposed, and tracks whether
 * the timer is running.
 */
using Schedule;


namespace Common.Scheduling
{
	internal class ScheduledJob : IScheduledJob
	{
		internal ScheduledJob(ScheduleTimer pTimer)
		{
			this.mTimer = pTimer;
		}


		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Runs only once. It stops the timer only if it is running, then disposes and drops it, so
		/// later calls to Start and Stop do nothing.
		/// </summary>
		protected virtual void Dispose(bool pDisposing)
		{
			if(this.mDisposed == false)
			{
				if(pDisposing)
				{
					if(this.mTimer != null)
					{
						if(this.mIsStarted)
						{
							this.mTimer.Stop();
						}
						this.mTimer.Dispose();
						this.mTimer = null;
					}
				}
				this.mDisposed = true;
			}
		}

		public void Start()
		{
			if(this.mTimer != null)
			{
				mTimer.Start();
				this.mIsStarted = true;
			}
		}

		public void Stop()
		{
			if(this.mTimer != null)
			{
				this.mTimer.Stop();
				this.mIsStarted = false;
			}
		}


		public bool IsStarted
		{
			get
			{
				return mIsStarted;
			}
		}

		private ScheduleTimer mTimer;

		private bool mDisposed = false;
		private bool mIsStarted = false;
	}
}
