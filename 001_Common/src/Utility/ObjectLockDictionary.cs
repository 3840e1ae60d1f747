/*
 * Hands out one lock object per key, creating it on the first Lock and closing it when Unlock
 * brings the key's count to zero. The dictionary's monitor guards only the bookkeeping; the
 * blocking acquire runs outside it, so waiting on one key does not hold up others. The count
 * covers holders and waiters alike, so the entry survives while any thread still waits. Subclasses
 * choose the lock type by overriding the four protected methods.
 */
using System.Collections.Generic;
using System.Threading;

namespace Common.Utility
{
    public class ObjectLockDictionary<T, L> where L : class
    {
        class LockHolder
        {
            public int mLockRefCount = 0;
            public L mLock = null;
        }

        private Dictionary<T, LockHolder> mLockDict = new Dictionary<T, LockHolder>();

        public int Lock(T pObjKey)
        {
            LockHolder lLockHolder = null;
            int lLockCount = 0;
            L lLockObj = null;

            lock (mLockDict)
            {
                if (!mLockDict.TryGetValue(pObjKey, out lLockHolder))
                {
                    lLockHolder = new LockHolder();
                    lLockHolder.mLock = CreateLockObject(pObjKey);
                    mLockDict[pObjKey] = lLockHolder;
                }
                lLockHolder.mLockRefCount++;
                lLockCount = lLockHolder.mLockRefCount;
                lLockObj = lLockHolder.mLock;
            }

            LockObject(lLockObj);

            // Returns the count after this call, e.g. 2 when one other thread already holds or
            // waits on the key.
            return lLockCount;
        }

        public int Unlock(T pObjKey)
        {
            LockHolder lLockHolder = null;
            int lLockCount = 0;
            L lLockObj = null;

            try
            {
                lock (mLockDict)
                {
                    // An unknown key throws KeyNotFoundException here; the finally block then
                    // passes null to UnlockObject and CloseLockObject.
                    lLockHolder = mLockDict[pObjKey];
                    lLockObj = lLockHolder.mLock;

                    lLockHolder.mLockRefCount--;
                    lLockCount = lLockHolder.mLockRefCount;
                    if (lLockCount <= 0)
                    {
                        mLockDict.Remove(pObjKey);
                    }
                }
            }
            finally
            {
                UnlockObject(lLockObj);
                if (lLockCount <= 0)
                {
                    CloseLockObject(lLockObj);
                }
            }

            return lLockCount;
        }
        
        protected virtual L CreateLockObject(T pObjKey)
        {
            // Yields an object only when L is object itself. For any other L the cast gives null
            // and Monitor.Enter would throw, so such subclasses override this.
            return new object() as L;
        }

        protected virtual void CloseLockObject(L pLockObj)
        {
            // does nothing by default.
        }
        
        protected virtual void LockObject(L pLockObj)
        {
            Monitor.Enter(pLockObj);
        }

        protected virtual void UnlockObject(L pLockObj)
        {
            if (pLockObj != null)
            {
                Monitor.Exit(pLockObj);
            }
        }
	}
}
