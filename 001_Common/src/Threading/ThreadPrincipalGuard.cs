/*
 * Sets Thread.CurrentPrincipal to a given principal context for the life of the guard and puts the
 * previous principal back on Dispose. By default it also suppresses execution-context flow while
 * active, and undoes that suppression on Dispose when it started it in the default AppDomain.
 * Guards are normally made through ConstructGuard, which calls a static factory delegate that a
 * subclass can swap with SetConstructGuardDelegate.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Common.Threading
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated Code")]
    public class ThreadPrincipalGuard : IDisposable 
    {
        protected delegate IDisposable ConstructGuardDel(IPrincipalContext pContext);
        private static ConstructGuardDel sConstructGuardDel = pContext => new ThreadPrincipalGuard(pContext);
        private bool mIsDisposed;
        private IPrincipal mPrevPrincipal;
        private IPrincipalContext mCurrentPrincipal;
        private AsyncFlowControl mFlowControl;
        private bool mFlowRestoreRequired;

        //--------------------------------------------------------------------------    
        public ThreadPrincipalGuard(IPrincipalContext pPrincipal) : this(pPrincipal, true)
        {   
        }

        //--------------------------------------------------------------------------    
        public ThreadPrincipalGuard(IPrincipalContext pPrincipal, bool pSuppressFlow)
        {
            if (pPrincipal == null)
            {
                throw new InvalidOperationException("Attempting to set null Thread.CurrentPrincipal");
            }
            mCurrentPrincipal = pPrincipal;
            // The previous principal is saved before it is replaced; nested guards each restore
            // their own saved value, so they must be disposed in reverse order of creation.
            mPrevPrincipal = System.Threading.Thread.CurrentPrincipal;
            System.Threading.Thread.CurrentPrincipal = pPrincipal;
            // Suppression is started only when flow is not already suppressed, so an outer
            // suppression is left for its owner to undo.
            if (pSuppressFlow && !ExecutionContext.IsFlowSuppressed())
            {
                mFlowControl = ExecutionContext.SuppressFlow();
                mFlowRestoreRequired = System.AppDomain.CurrentDomain.IsDefaultAppDomain();
            }
        }

        //--------------------------------------------------------------------------
        public static IDisposable ConstructGuard(IPrincipalContext pContext)
        {
            if (pContext == null)
            {
                throw new NullReferenceException("Attempting to call ThreadPrincipalGuard.ConstructGuard with null Context");
            }
            return sConstructGuardDel(pContext);
        }

        //--------------------------------------------------------------------------
        protected static void SetConstructGuardDelegate(ConstructGuardDel pDelegate)
        {   //For testing purposes
            sConstructGuardDel = pDelegate;
        }

        #region IDisposable Members
        //--------------------------------------------------------------------------    
        public void Dispose()
        {
            Dispose(true);
        }

        //--------------------------------------------------------------------------    
        protected virtual void Dispose(bool pDisposing)
        {
            // A second Dispose does nothing, and Dispose(false) only marks the guard disposed
            // without restoring anything.
            if (!mIsDisposed)
            {
                if (pDisposing)
                {
                    if (mFlowRestoreRequired)
                    {
                        // AsyncFlowControl.Undo must run on the thread that called SuppressFlow,
                        // so the guard has to be disposed on the thread that created it.
                        mFlowControl.Undo();
                    }
                    System.Threading.Thread.CurrentPrincipal = mPrevPrincipal;
                }
                mIsDisposed = true;
            }
        }

        protected IPrincipalContext CurrentPrincipal
        {
            get { return mCurrentPrincipal; }
        }
        #endregion
    }
}
