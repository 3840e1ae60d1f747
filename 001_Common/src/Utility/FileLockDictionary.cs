/*
 * Locks file paths across processes with named system mutexes, one per path, kept in the base
 * class's reference-counted dictionary.
 */
using System.Threading;
using Common.Logging;

namespace Common.Utility
{
    public class FileLockDictionary : ObjectLockDictionary<string, Mutex>
    {
        private static readonly ILog cLog = LogFactory.GetLogger(typeof (FileLockDictionary));

        protected override Mutex CreateLockObject(string pObjKey)
        {
            // The name is the lowercased path with backslashes, slashes and colons removed. So
            // "C:\Data\a.txt" becomes "cdataa.txt", and paths differing only in case or in those
            // characters share one mutex.
            string lPath = pObjKey.ToLower();
            lPath = lPath.Replace("\\", "");
            lPath = lPath.Replace("/", "");
            lPath = lPath.Replace(":", "");

            return new Mutex(false, lPath);
        }

        protected override void CloseLockObject(Mutex pLockObj)
        {
            pLockObj.Close();
        }

        protected override void LockObject(Mutex pLockObj)
        {
            // Waits without a timeout. A mutex must be released by the thread that acquired it, so
            // Unlock has to run on the locking thread.
            pLockObj.WaitOne();
        }

        protected override void UnlockObject(Mutex pLockObj)
        {
            if (pLockObj != null)
            {
                pLockObj.ReleaseMutex();
            }
        }
    }
}
