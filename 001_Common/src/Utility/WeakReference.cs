/*
 * Typed wrapper around System.WeakReference that returns the target as T, or null once the object
 * has been collected.
 */
using System;

namespace Common.Utility
{
    public sealed class WeakReference<T> where T : class
    {
        /// <summary>
        /// Inside this generic class the plain name WeakReference refers to the non-generic
        /// System.WeakReference, not to this type.
        /// </summary>
        private WeakReference mRef;

        public WeakReference(T pTarget)
        {
            mRef = new WeakReference(pTarget);
        }

        public WeakReference(T pTarget, Boolean pTrackResurrection)
        {
            mRef = new WeakReference(pTarget, pTrackResurrection);
        }

        public T Target
        {
            get
            {
                if (mRef == null)
                {
                    return default(T);
                }
                else
                {
                    return mRef.Target as T;
                }
            }
            set
            {
                mRef.Target = value;
            }
        }

        /// <summary>
        /// True means the reference keeps tracking the object after finalization, as chosen through
        /// pTrackResurrection in the constructor.
        /// </summary>
        public Boolean TrackResurrection
        {
            get
            {
                if (mRef == null)
                {
                    return false;
                }
                else
                {
                    return mRef.TrackResurrection;
                }
            }
        }
    }
}
