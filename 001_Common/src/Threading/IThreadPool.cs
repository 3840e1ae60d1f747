/*
 * Work goes in through QueueUserWorkItem or its Unsecured variants, and a wait handle can be
 * registered with a callback that runs when it is signalled or times out.
 */
using System;
using System.Threading;

namespace Common.Threading
{
    /// <summary>
    /// A pool that queues work; Secured work runs under the queuing thread's principal context,
    /// Unsecured work does not.
    /// </summary>
    public interface IThreadPool : IDisposable
    {
        IThreadPool Unsecured { get; }
        IThreadPool Secured { get; }

        /// <summary>
        /// Returns whether the item was queued; the pState overload hands that object to the
        /// callback.
        /// </summary>
        bool QueueUserWorkItem(WaitCallback pCallBack);
        bool QueueUserWorkItem(WaitCallback pCallBack, object pState);
        bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack);
        bool UnsecuredQueueUserWorkItem(WaitCallback pCallBack, object pState);

        /// <summary>
        /// These four overloads differ only in the timeout's type: int, long or uint milliseconds,
        /// or a TimeSpan.
        /// </summary>
        RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce);
        RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, long millisecondsTimeOutInterval, bool executeOnlyOnce);
        RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, TimeSpan timeout, bool executeOnlyOnce);
        RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, uint millisecondsTimeOutInterval, bool executeOnlyOnce);
    }
}
