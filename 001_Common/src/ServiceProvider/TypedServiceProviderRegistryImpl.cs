using System;
using Common.Utility;
using System.Threading;
using Common.Threading;
using System.Collections.Generic;

namespace Common.ServiceProvider
{
    /// <summary>
    /// A registry of providers keyed by KEY. Until a second thread registers, it runs without
    /// locks; after that, every access takes mProviderMapLock.
    /// </summary>
    public abstract class TypedServiceProviderRegistryImpl<KEY>
	{
		public delegate T ConstructDelegate<T>() where T : class;

		// mIsLockingRequired can only transition from 0 to 1 once
		// Currently there is no notification by the owner that all threads have been registered and threading is now restricted
		private int mIsLockingRequired = 0;

		// internal mutex used to insure that during the locking phase the dictionary is not accessed
		// used in TryQueryProvider, QueryProvider, GetAllProviders
		private int mIsInMapAccess = 0;

        private Dictionary<KEY,object> mProviderMap = new Dictionary<KEY, object>();
        private object mProviderMapLock = new object();

		/// <summary>
		/// Holds the thread that built the registry; a registration from any other thread turns
		/// locking on.
		/// </summary>
		private int? mRunningThreadId = null;

        protected TypedServiceProviderRegistryImpl()
		{
			mRunningThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public virtual void RegisterProvider<T>(KEY pKey, T pProvider) where T: class
		{
			bool lIsSingleThreaded = true;
			int lCurThreadId = Thread.CurrentThread.ManagedThreadId;
			if (mRunningThreadId.HasValue == false)
			{
				mRunningThreadId = lCurThreadId;
			}
			else
			{
                lIsSingleThreaded = (mRunningThreadId.Value == lCurThreadId);
			}
			// Enable locking access to provider map
			if (lIsSingleThreaded == false &&
				mIsLockingRequired == 0)
			{
				// Turn the flag on first so new callers take the lock, then wait inside the lock
				// until the unlocked readers still in progress have left.
				Interlocked.Exchange(ref mIsLockingRequired, 1);
				lock (mProviderMapLock)
				{
					while (mIsInMapAccess != 0)
					{
                        // Don't want to use ApplicationController.ThreadWait()
                        //   because we are not assuming an ApplicationController instance
						ApplicationWaiter.GetInstance().CurrentThreadSleep(1);
					}
				}
			}

			IDisposable lUnlockedAccess = this.UnlockedMapAccess;
			if (lUnlockedAccess == null)
			{
				lock (mProviderMapLock)
				{
					this.InsertIntoDictionary(pKey, pProvider);
				}
			}
			else
			{
				using (lUnlockedAccess)
				{
					this.InsertIntoDictionary(pKey, pProvider);
				}
			}

		}
		/// <summary>
		/// A duplicate key throws, and so does a null key; the key check comes after the lookup.
		/// </summary>
		private void InsertIntoDictionary(KEY pKey, object pProvider)
		{
			object lServiceRef = null;
			if (mProviderMap.TryGetValue(pKey, out lServiceRef) )
			{
                throw new ServiceProviderRegistryException("Provider with name " + pKey.ToString() +
                                                             " is already registered as Type " +
                                                             lServiceRef.GetType().AssemblyQualifiedName);
			}
            // The "blank" branch never runs, because this branch is taken only when pKey is null.
            if (pKey == null)
            {
                throw new ServiceProviderRegistryException("Provider of Type " + pProvider.GetType().AssemblyQualifiedName + " cannot be registered with " +
                                                             (pKey == null ? "null" : "blank") + " name");
            }
            this.mProviderMap[pKey] = pProvider;
		}
        /// <summary>
        /// Throws KeyNotFoundException when the key is missing; a provider that is not a T gives
        /// null.
        /// </summary>
        public virtual T QueryProvider<T>(KEY pKey) where T : class
        {
            T lProvider = null;
			// Enable locking access to provider map
			IDisposable lUnlockedAccess = this.UnlockedMapAccess;
			if (lUnlockedAccess == null)
			{
				lock (mProviderMapLock)
				{
					lProvider = mProviderMap[pKey] as T;
				}
			}
			else
			{
				using (lUnlockedAccess)
				{
					lProvider = mProviderMap[pKey] as T;
				}
			}

            return lProvider;
        }
        /// <summary>
        /// A missing key or a provider that is not a T gives null.
        /// </summary>
        public virtual T TryQueryProvider<T>(KEY pKey) where T: class
        {
			object lServiceRef = null;
			// Enable locking access to provider map
			IDisposable lUnlockedAccess = this.UnlockedMapAccess;
			if (lUnlockedAccess == null)
			{
				lock (mProviderMapLock)
				{
					if (mProviderMap.TryGetValue(pKey, out lServiceRef) == false)
					{
                        return default(T);
					}
				}
			}
			else
			{
				using (lUnlockedAccess)
				{
					if (mProviderMap.TryGetValue(pKey, out lServiceRef) == false)
					{
                        return default(T);
					}
				}
			}


            return lServiceRef as T;
        }

		public object this[KEY pKey]
		{
			get
			{
				return this.QueryProvider<object>(pKey);
			}
		}
		
		/// <summary>
		/// Returns a snapshot list; values that are not a VALUE appear as null.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<KEY, VALUE>> GetAllProviders<VALUE>() where VALUE : class
		{
			List<KeyValuePair<KEY, VALUE>> lList = new List<KeyValuePair<KEY, VALUE>>();

			// Enable locking access to provider map
			IDisposable lUnlockedAccess = this.UnlockedMapAccess;
			if (lUnlockedAccess == null)
			{
				lock (mProviderMapLock)
				{
					foreach (var iKVP in mProviderMap)
					{
						lList.Add(new KeyValuePair<KEY, VALUE>(iKVP.Key, iKVP.Value as VALUE));
					}
				}
			}
			else
			{
				using (lUnlockedAccess)
				{
					foreach (var iKVP in mProviderMap)
					{
						lList.Add(new KeyValuePair<KEY, VALUE>(iKVP.Key, iKVP.Value as VALUE));
					}
				}
			}

			return lList;
		}		

        /// <summary>
        /// Counts readers in the unlocked phase so that turning on locking can wait for them to
        /// drain.
        /// </summary>
        private IDisposable MapAccessGuard
        {
            get
            {
                return new OperationScopeGuard(delegate() { Interlocked.Increment(ref mIsInMapAccess); },
                                                delegate() { Interlocked.Decrement(ref mIsInMapAccess); });
            }
        }

        /// <summary>
        /// Counts the caller in as a reader first and then reads the flag, so a registration that
        /// turns locking on either waits for this reader or is seen by it. Null, with the count
        /// given back, once locking is on.
        /// </summary>
        private IDisposable UnlockedMapAccess
        {
            get
            {
                IDisposable lGuard = this.MapAccessGuard;
                if (mIsLockingRequired == 0)
                {
                    return lGuard;
                }
                lGuard.Dispose();
                return null;
            }
        }
    }
}
