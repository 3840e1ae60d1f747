using System;

namespace Common.Scheduling
{
	/// <summary>
	/// A scheduled task that can be started and stopped; disposing it ends its runs.
	/// </summary>
	public interface IScheduledJob : IDisposable
	{
		void Start();
		void Stop();
		bool IsStarted { get; }
	}
}
