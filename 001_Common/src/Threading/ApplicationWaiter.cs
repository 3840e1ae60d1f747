/*
 * One shared instance whose method blocks the calling thread for the given number of milliseconds.
 */
using System;
using System.Threading;

namespace Common.Threading
{
    public class ApplicationWaiter
    {
        private static readonly ApplicationWaiter sInstance = new ApplicationWaiter();

        public static ApplicationWaiter GetInstance()
        {
            return sInstance;
        }

        public void CurrentThreadSleep(int pMilliseconds)
        {
            Thread.Sleep(pMilliseconds);
        }
    }
}
