/*
 * Holds the handlers of an event of delegate type E, with += and -= going through
 * WeakEventRegistry instead of editing the handler list directly. Add and Remove pass the registry
 * callbacks that combine a handler into the held multicast delegate or take it out. So when the
 * list actually changes is up to the registry. Fire hands out the held delegate to invoke; when
 * there is none, it falls back to whatever mWeakHandlerGetter picks from the registry's empty
 * handler set.
 */
using System;
using System.Security.Permissions;

namespace Common.Utility
{
    [Serializable()]
    public class WeakEvent<E>
    {
        private E mEventHandlers;
        private Func<IWeakEventRegistrySignatures, E> mWeakHandlerGetter;

        public WeakEvent(Func<IWeakEventRegistrySignatures, E> pWeakHandlerGetter)
        {
            mWeakHandlerGetter = pWeakHandlerGetter;
        }

        public static WeakEvent<E> operator +(WeakEvent<E> pWeakEventHandlers, E pNewHandler)
        {
            pWeakEventHandlers.Add(pNewHandler);
            return pWeakEventHandlers;
        }

        public static WeakEvent<E> operator -(WeakEvent<E> pWeakEventHandlers, E pHandlerToRemove)
        {
            pWeakEventHandlers.Remove(pHandlerToRemove);
            return pWeakEventHandlers;
        }

        public Delegate[] GetInvocationList()
        {
            E eventHandlers = mEventHandlers;
            if (eventHandlers == null)
            {
                return new Delegate[] { };
            }
            return (eventHandlers as Delegate).GetInvocationList();
        }

        public E Fire
        {
            get
            {
                // The field is read once into a local, so the null check and the returned value
                // see the same delegate even if a callback changes the field in between.
                E eventHandlers = mEventHandlers;
                if (eventHandlers == null)
                {
                    return mWeakHandlerGetter(WeakEventRegistry.EmptyWeakEventRegistryHandlers.Instance);
                }
                return eventHandlers;
            }
        }

        public void Add(E pHandler)
        {
            WeakEventRegistry.Register<E>(
                eh => mEventHandlers = (E)(object)(Delegate.Combine(mEventHandlers as Delegate, eh as Delegate)),
                pHandler,
                mWeakHandlerGetter,
                eh => mEventHandlers = (E)(object)(Delegate.Remove(mEventHandlers as Delegate, eh as Delegate))
            );
        }

        public void Remove(E pHandler)
        {
            WeakEventRegistry.Unregister<E>(
                eh => mEventHandlers = (E)(object)(Delegate.Remove(mEventHandlers as Delegate, eh as Delegate)),
                pHandler
            );
        }
    }
}
