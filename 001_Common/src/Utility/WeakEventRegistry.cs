/*
 * Register wraps a handler in a WeakHandler, gets from the caller's getter a delegate of the
 * event's type bound to that wrapper, records the wrapper weakly and subscribes the delegate, so
 * the event keeps the wrapper alive while the wrapper keeps the target only weakly. Unregister
 * finds the wrapper again by matching and unsubscribes its delegate; one lock on the shared list
 * guards every record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Common.Utility
{
    /// <summary>
    /// The handler shapes a WeakEvent's getter binds to, e.g. s => s.Handle.
    /// </summary>
    public interface IWeakEventRegistrySignatures
    {
        void Handle(object pSender, EventArgs pArgs);
        void Handle<TArgs>(object pSender, TArgs pArgs);
    }

    /// <summary>
    /// Subscribes handlers through weak handler objects that keep the handler's target only
    /// weakly; a weak handler whose target was collected unsubscribes itself when invoked.
    /// </summary>
    public static class WeakEventRegistry
    {
        /// <summary>
        /// Handlers that ignore every call, with one shared instance.
        /// </summary>
        public sealed class EmptyWeakEventRegistryHandlers : IWeakEventRegistrySignatures
        {
            public static readonly EmptyWeakEventRegistryHandlers Instance = new EmptyWeakEventRegistryHandlers();

            public void Handle(object pSender, EventArgs pArgs) { }
            public void Handle<TArgs>(object pSender, TArgs pArgs) { }
        }

        /// <summary>
        /// mWeakDelegate is the E built over this wrapper, kept so that exact delegate can later be
        /// removed from the event.
        /// </summary>
        private class WeakHandler<E> : IWeakEventRegistrySignatures
        {
            private readonly WeakReference mTarget;
            private readonly MethodInfo mMethod;
            private readonly Action<E> mRemove;
            internal E mWeakDelegate;

            public WeakHandler(Delegate pHandler, Action<E> pRemove)
            {
                // A static handler has no target, so nothing is held weakly and the wrapper never
                // expires on its own.
                mTarget = pHandler.Target == null ? null : new WeakReference(pHandler.Target);
                mMethod = pHandler.Method;
                mRemove = pRemove;
            }

            public bool Matches(Action<E> pRemove, Delegate pHandler)
            {
                object lTarget = mTarget == null ? null : mTarget.Target;
                // Compares the remove callback's target, not the delegate instance, so a newly
                // built remove delegate over the same target still matches.
                return mRemove.Target == pRemove.Target && lTarget == pHandler.Target && mMethod == pHandler.Method;
            }

            public void Handle(object pSender, EventArgs pArgs)
            {
                Invoke(pSender, pArgs);
            }

            public void Handle<TArgs>(object pSender, TArgs pArgs)
            {
                Invoke(pSender, pArgs);
            }

            private void Invoke(object pSender, object pArgs)
            {
                object lTarget = null;
                if (mTarget != null)
                {
                    lTarget = mTarget.Target;
                    if (lTarget == null)
                    {
                        // The target was collected: drop the record and unsubscribe this wrapper's
                        // delegate, skipping the call.
                        Forget(this);
                        mRemove(mWeakDelegate);
                        return;
                    }
                }
                try
                {
                    mMethod.Invoke(lTarget, new object[] { pSender, pArgs });
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the handler's own exception instead of the reflection wrapper.
                    throw e.InnerException;
                }
            }
        }

        // Weak references to the weak handlers: a handler lives as long as the event holds it.
        private static readonly List<WeakReference> sRecords = new List<WeakReference>();

        public static void Register<E>(Action<E> pAdd, E pHandler, Func<IWeakEventRegistrySignatures, E> pWeakHandlerGetter, Action<E> pRemove)
        {
            // E must be a delegate type; the double cast compiles for any E but throws
            // InvalidCastException otherwise.
            WeakHandler<E> lWeakHandler = new WeakHandler<E>((Delegate)(object)pHandler, pRemove);
            lWeakHandler.mWeakDelegate = pWeakHandlerGetter(lWeakHandler);
            lock (sRecords)
            {
                // Each registration prunes records of collected wrappers, so the list does not
                // keep dead entries.
                sRecords.RemoveAll(r => !r.IsAlive);
                sRecords.Add(new WeakReference(lWeakHandler));
            }
            // Subscribing happens after recording and outside the lock.
            pAdd(lWeakHandler.mWeakDelegate);
        }

        public static void Unregister<E>(Action<E> pRemove, E pHandler)
        {
            Delegate lHandler = (Delegate)(object)pHandler;
            WeakHandler<E> lFound = null;
            lock (sRecords)
            {
                // Only the first match is removed, so a handler registered twice needs two
                // Unregister calls.
                foreach (WeakReference lRecord in sRecords)
                {
                    WeakHandler<E> lWeakHandler = lRecord.Target as WeakHandler<E>;
                    if (lWeakHandler != null && lWeakHandler.Matches(pRemove, lHandler))
                    {
                        lFound = lWeakHandler;
                        sRecords.Remove(lRecord);
                        break;
                    }
                }
            }
            // With no match nothing is unsubscribed and no error is raised.
            if (lFound != null)
            {
                pRemove(lFound.mWeakDelegate);
            }
        }

        private static void Forget(object pWeakHandler)
        {
            lock (sRecords)
            {
                // Matches by wrapper identity; records of collected wrappers stay until the next
                // Register prunes them.
                sRecords.RemoveAll(r => r.Target == pWeakHandler);
            }
        }
    }
}
