namespace Common.Patterns.Singleton
{
	/// <summary>
	/// Creates the instance on first access with double-checked locking. If the initializer returns
	/// null, it runs again on the next access.
	/// </summary>
	public class LazyInitializer<T>	where T : class
	{
		public delegate T Initializer();

		Initializer mInitializer;
		T mInstance = null;

		public LazyInitializer(Initializer pInitializer)
		{
			mInitializer = pInitializer;
		}

		public T Instance
		{
			get
			{
				if (mInstance == null)
				{
					// Locking on this means outside code that locks the same object contends with
					// initialisation.
					lock (this)
					{
						if (mInstance == null)
						{
							// mInstance is an object, the compiler may reorder assignment and chcking
                            //  using an object memory barrier.
                            //  here we prevent that reordering with an interlocked exchange.
							System.Threading.Interlocked.Exchange(ref mInstance, mInitializer());
						}
					}
				}
				return mInstance;
			}
		}
	}
}
