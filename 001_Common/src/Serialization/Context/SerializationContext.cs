using System;
using System.Collections;
using Common.Logging;

namespace Common.Serialization.Context
{
    #region serializationContextScope
    /// <summary>
    /// Pushes a context onto a per-thread stack for the scope's lifetime, so deeper code on the
    /// same thread can read Current. Scopes must be disposed innermost first, on the thread that
    /// created them.
    /// </summary>
    public class SerializationContextScope : IDisposable
    {
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(SerializationContextScope));
        #region class SerializationContextScopeCol
        private class SerializationContextScopeCol
        {
            public System.Collections.Generic.Stack<ISerializationContext> mContextStack = new System.Collections.Generic.Stack<ISerializationContext>();

            public ISerializationContext Top
            {
                get
                {
                    // Returns null when empty, instead of letting Stack.Peek throw
                    // InvalidOperationException.
                    if (mContextStack.Count > 0)
                        return mContextStack.Peek();

                    return null;
                }
            }

            public int Count { get { return mContextStack.Count; } }

            public void Push(ISerializationContext pContext)
            {
                mContextStack.Push(pContext);
            }

            public ISerializationContext Pop()
            {
                return mContextStack.Pop();
            }

        }
        #endregion // class SerializationContextScopeCol
        
        /// <summary>
        /// Each thread gets its own stack, created lazily in CommonConstruct. A ThreadStatic field
        /// initializer would run only on the first thread.
        /// </summary>
        [ThreadStatic]
        private static SerializationContextScopeCol sThreadStaticContextScopeCol;

        #region Public Properties

        public static ISerializationContext Current
        {
            get
            {
                // Null both before any scope opens on this thread and after the last one has been
                // disposed.
                if (sThreadStaticContextScopeCol == null)
                    return null;
                return sThreadStaticContextScopeCol.Top;
            }
        }

        public static SerializationState CurrentState
        {
            get 
            { 
                // Read once, so the null check and the State read use the same context.
                ISerializationContext aContext = Current;

                if (aContext == null)
                    return SerializationState.eNone;

                return aContext.State;
            }
        }

        #endregion // Public Properties

        public SerializationContextScope(SerializationState pSerState)
        {
            // Passing Current makes a nested context share the outer one's finalizers, user data
            // and reference count, when the outer context is a SerializationContextImpl.
            CommonConstruct(new SerializationContextImpl(pSerState, Current));
        }

        public SerializationContextScope( ISerializationContext pContext )
        {
            // The given context is pushed as is. The scope disposes it on exit if it is
            // IDisposable.
            CommonConstruct( pContext );
        }

        /// <summary>
        /// Common Constructor logic
        /// </summary>
        private void CommonConstruct(ISerializationContext pContext)
        {
            if (sThreadStaticContextScopeCol == null)
                sThreadStaticContextScopeCol = new SerializationContextScopeCol();

            sThreadStaticContextScopeCol.Push(pContext);
        }

        #region Destruct / Dispose

        ~SerializationContextScope()
        {
            // Nothing is popped from the finalizer. The stack belongs to the creating thread, and
            // the finalizer thread sees its own ThreadStatic field.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Destruct / Dispose

        private bool mDisposed = false;

        /// <summary>
        /// Pops whatever is on top of the stack. That is this scope's context only when scopes are
        /// disposed in reverse order of creation.
        /// </summary>
        protected void Dispose(bool pDisposing)
        {
            if (!mDisposed)
            {
                if (pDisposing)
                {
                    // Dispose managed resources here

                    ISerializationContext aContext = sThreadStaticContextScopeCol.Pop();

                    // A null context can be pushed through the second constructor. It is popped
                    // here but has nothing to dispose.
                    if (aContext != null)
                    {
                        if (aContext is IDisposable)
                        {
                            ((IDisposable)aContext).Dispose();
                        }
                    }

                    // Releases the per-thread stack once no scope is open. The next scope on this
                    // thread creates a new one.
                    if (sThreadStaticContextScopeCol.Count <= 0)
                        sThreadStaticContextScopeCol = null;

                    mDisposed = true; // or some other indicator to prevent us from entering this code again
                }
            }
        }

    }
    #endregion // serializationContextScope
    #region serializationContextImpl

    /// <summary>
    /// Serialization Context implmentation class provides support for (limited)
    /// nesting of context, tracking state, ability to adjust variables to provide
    /// callback functions, context lifetime interaction.
    /// </summary>
    /// <remarks>
    ///     <example>
    /// 	    //
    /// 	    // within your proxy class both servers & clients use SerializationContextScope
    ///         // to ensure that serialization and deserialization callbacks can check state
    ///         // interigitly.
    /// 	    //
    /// 	    using ( new SerializationContextScope( SerializationState.eSerializing ) )
    /// 	    {
    /// 		    // do important stuff that can monitor "my" (SerializerContextScope.Current)
    ///             //      state....
    /// 	    }
    ///     </example>
    ///     <example>
    /// 	    //
    ///         // within "IPersistStorage interface's Save callback (or any other callback)
    /// 	    // monitor the state of SerializationContext through the SerializationContextScope's
    /// 	    // Current static Property....
    /// 	    //
    /// 	    void IPersistStreamInit.Save( IStream aStream, BOOL isClearDirty )
    /// 	    {
    /// 		    SerializationState aState = SerializationContextScope.CurrentState;
    ///         
    /// 		    if ( aState == SerializationState.eSerializing )
    /// 		    {
    /// 			    // The Save call is a part of SerializationContextScope controlled level, treat accordingly
    /// 		    }
    /// 	    }
    ///     </example>
    /// </remarks>
    public class SerializationContextImpl : ISerializationContext
    {
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(SerializationContextImpl));
        #region private class ContextState
        /// <summary>
        /// State shared by an outer context and every context nested in it. mRefCount counts how
        /// many live contexts share it.
        /// </summary>
        private class ContextState
        {
            public int mRefCount;

            public System.Collections.Generic.List<ExitContextScopeFinalizer> mFinalizerCol =
                new System.Collections.Generic.List<ExitContextScopeFinalizer>();

            public System.Collections.Generic.Dictionary<object, int> mFinalizerDict =
                new System.Collections.Generic.Dictionary<object, int>();

            public System.Collections.Generic.Dictionary<object, object> mUserDataDict =
                new System.Collections.Generic.Dictionary<object, object>();

            public ContextState()
            {
            }
        }
        #endregion // ContextState
        private SerializationState mSerState;

        public SerializationState State
        {
            get { return mSerState; }
        }
        
        private bool mDisposed = false;

        private ContextState mContextState;

        public SerializationContextImpl( SerializationState pSerState )
        {
            mSerState = pSerState;
            mContextState = new ContextState();
            // A fresh state starts at a count of one, for this context alone.
            mContextState.mRefCount++;
        }

        internal SerializationContextImpl(SerializationState pSerState, ISerializationContext pTopContext)
        {
            mSerState = pSerState;

            // Only a SerializationContextImpl parent shares its state. Any other
            // ISerializationContext gets a new, separate state.
            if ( (pTopContext != null) && (pTopContext is SerializationContextImpl) )
                mContextState = (pTopContext as SerializationContextImpl).mContextState;
            else
                mContextState = new ContextState();

            // For example, an outer context plus two nested ones give a count of 3. Finalizers run
            // only when the last of the three is disposed.
            mContextState.mRefCount++;
        }

        /// <summary>
        /// Desctruct is normally called only when subsystems Dispose(have leaked),
        /// and SerializationContextImpl objects desicdes to Dispose on Desctruct
        /// </summary>
        ~SerializationContextImpl()
        {
            Dispose(false);
        }

        public void SetData<T>(object pKey, T pData)
        {
            // An existing key is overwritten. The data is visible to every context sharing this
            // state.
            mContextState.mUserDataDict[pKey] = pData;
        }

        public T GetData<T>(object pKey)
        {
            object anObj;

            // A missing key gives default(T), e.g. 0 for int or null for a reference type. A
            // stored value of another type makes the cast throw InvalidCastException.
            if (mContextState.mUserDataDict.TryGetValue(pKey, out anObj))
                return (T)anObj;

            return default(T);
        }

        public void AddExitFinalizer(object pKey, ExitContextScopeFinalizer pFinalizerDelegate)
        {
            // Finalizers run in the order they were added. With a duplicate key, the delegate
            // leaves the list again before the exception, so it does not run.
            mContextState.mFinalizerCol.Add(pFinalizerDelegate);

            if (pKey != null)
            {
                int aFinalizerIndex = -1;

                if (mContextState.mFinalizerDict.TryGetValue(pKey, out aFinalizerIndex))
                {
                    mContextState.mFinalizerCol.RemoveAt(mContextState.mFinalizerCol.Count - 1);
                    throw new InvalidOperationException("ExitContextScopeFinalizer with key " + pKey + " is already in dictionary");
                }

                // Stores the list position; for example, the third finalizer added gets index 2.
                mContextState.mFinalizerDict[pKey] = mContextState.mFinalizerCol.Count - 1;
            }

        }
        public bool RemoveExitFinalizer(object pKey)
        {
            if (pKey == null)
                return false;

            int aFinalizerIndex = -1;

            if (mContextState.mFinalizerDict.TryGetValue(pKey, out aFinalizerIndex))
            {
                // The slot is nulled, not removed, so indexes held for other keys stay valid. The
                // key leaves the dictionary, so it can be added again.
                mContextState.mFinalizerCol[aFinalizerIndex] = null;
                mContextState.mFinalizerDict.Remove(pKey);
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool pDisposing)
        {
            if (!mDisposed)
            {
                if ( pDisposing )
                {
                    // Dispose managed resources here

                    mContextState.mRefCount--;
                    // Finalizers run and the lists are cleared only when the last context sharing
                    // this state is disposed.
                    if (mContextState.mRefCount <= 0)
                    {
                        foreach (ExitContextScopeFinalizer aFinalizer in mContextState.mFinalizerCol)
                        {
                            if (aFinalizer != null)
                                aFinalizer();
                        }

                        mContextState.mFinalizerCol.Clear();
                        mContextState.mFinalizerDict.Clear();
                    }
                }

                // Also set on the finalizer path, where nothing is released and the shared count
                // is left unchanged.
                mDisposed = true; // or some other indicator to prevent us from entering this code again
            }
        }
    }
    #endregion // SerializationContextImpl
}
