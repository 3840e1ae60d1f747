/*
 * Takes a reader or writer lock on a ReaderWriterLock when constructed with a lock type, and gives
 * it back on Dispose, for use in using blocks. Asking for a writer lock while the thread already
 * holds a reader lock upgrades it, and Dispose then downgrades back. So a nested writer guard
 * inside a reader guard returns the thread to its reader lock for the outer guard to release.
 */
using System;
using System.Threading;

namespace Common.Threading
{
    public class ReaderWriterLockGuard : IDisposable
    {
        public enum LockType
        {
            ForWriting = 0,
            ForReading = 1,
        };

        /// <summary>
        /// Timeout in milliseconds for every acquire, upgrade included. ReaderWriterLock throws
        /// ApplicationException when it expires, and the guard then holds nothing.
        /// </summary>
        private const int cLockTimeout = 65535;

        private ReaderWriterLock mLock = null;

        private bool mIsDisposed = false;

        /// <summary>
        /// Set once this guard has taken the lock, so a guard that took none releases none.
        /// </summary>
        private bool mIsLockHeld = false;
        
        private bool mIsLockUpgraded = false;
        private LockCookie mLockCookie;

        /// <summary>
        /// Takes no lock; LockForWrite and LockForRead are protected, so only a subclass can lock
        /// through a guard made this way.
        /// </summary>
        public ReaderWriterLockGuard(ReaderWriterLock pLock)
        {
            CommonConstruct(pLock);
        }

        public ReaderWriterLockGuard(ReaderWriterLock pLock, LockType pLockType)
        {
            CommonConstruct(pLock);
            switch (pLockType)
            {
                case LockType.ForWriting:
                    LockForWrite();
                    break;
                case LockType.ForReading:
                    LockForRead();
                    break;
            }
        }

        private void CommonConstruct(ReaderWriterLock pLock)
        {
            mIsDisposed = false;
            mIsLockUpgraded = false;
            mLock = pLock;
        }

        ~ReaderWriterLockGuard()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void LockForWrite()
        {
            mIsLockUpgraded = false;
            if (mLock.IsReaderLockHeld)
            {
                // The cookie records the reader lock state that DowngradeFromWriterLock restores.
                mLockCookie = mLock.UpgradeToWriterLock(cLockTimeout);
                mIsLockUpgraded = true;
            }
            else
            {
                mLock.AcquireWriterLock(cLockTimeout);
            }
            mIsLockHeld = true;
        }

        protected void LockForRead()
        {
            mLock.AcquireReaderLock(cLockTimeout);
            mIsLockHeld = true;
        }

        protected void Dispose(bool pDisposing)
        {
            // mIsDisposed makes repeated Dispose calls do nothing.
            if (!mIsDisposed)
            {
                if (mIsLockHeld && mLock.IsWriterLockHeld)
                {
                    if (mIsLockUpgraded)
                    {
                        mLock.DowngradeFromWriterLock(ref mLockCookie);
                        mIsLockUpgraded = false;
                    }
                    else
                    {
                        mLock.ReleaseWriterLock();
                    }
                }
                else if (mIsLockHeld && mLock.IsReaderLockHeld)
                {
                    mLock.ReleaseReaderLock();
                }
                mIsDisposed = true;
            }
        }
    }
}
