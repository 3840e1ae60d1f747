/*
 * Runs an optional action when a scope starts and a list of actions when it ends, with Dispose
 * marking the end of the scope. The enter action runs at once inside the two-delegate constructor.
 * Exit actions are gathered into one multicast delegate by the constructors and by the ExitAction
 * and ExitActionDisposable setters. On Dispose every exit action runs in the order it was added,
 * unless exit actions were disabled beforehand. Each action runs on its own, so a failure is
 * logged without stopping the rest.
 */
using System;
namespace Common.Utility
{
    /// <summary>
    /// A class that manages things done on scope enter and exit.
    /// Dispose is used to invoke things on Exit.
    /// </summary>
    public class OperationScopeGuard : IDisposable
    {
        //--------------------------------------------------------------------------------
        public delegate void ScopeEnterAction();
        public delegate void ScopeExitAction();

        private ScopeEnterAction mScopeEnterAction;
        private ScopeExitAction mScopeExitAction;
        /// <summary>
        /// Checked only when Dispose runs, so the last Enable or Disable call before then decides
        /// whether any exit action runs.
        /// </summary>
        private bool mScopeExitActionEnabled = true;
        private bool mDisposed = false;
        private static readonly Common.Logging.ILog cLog = Common.Logging.LogFactory.GetLogger(typeof(OperationScopeGuard));

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Construct the scope guard.
        /// </summary>
        public OperationScopeGuard()
        {
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Construct the scope guard with a OnExit Object.
        /// </summary>
        public OperationScopeGuard(ScopeExitAction pScopeExitDel)
        {
            mScopeExitAction = pScopeExitDel;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Construct the scope guard with the OnScopeEnter and OnScopeExit functor objects.
        /// </summary>
        public OperationScopeGuard(ScopeEnterAction pScopeEnterDel, ScopeExitAction pScopeExitDel)
        {
            mScopeEnterAction = pScopeEnterDel;
            mScopeExitAction = pScopeExitDel;
            if (mScopeEnterAction != null)
            {
                // An exception from the enter action leaves the constructor, so no guard is
                // returned and no exit action will run.
                mScopeEnterAction();
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Add a Dispose Object
        /// </summary>
        public IDisposable ExitActionDisposable
        {
            set
            {
                this.ExitAction = () =>
                {
                    // A null disposable still adds an action, and that action does nothing.
                    if (value != null)
                    {
                        value.Dispose();
                    }
                };
            }
        }
        //--------------------------------------------------------------------------------
        public ScopeExitAction ExitAction
        {
            set
            {
                // Setting this adds to the existing exit actions instead of replacing them, so
                // assigning two actions makes both run.
                mScopeExitAction += value;
            }
        }
        //--------------------------------------------------------------------------------
        public void DisableExitAction()
        {
            mScopeExitActionEnabled = false;
        }

        public void EnableExitAction()
        {
            mScopeExitActionEnabled = true;
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        //--------------------------------------------------------------------------------
        protected void Dispose(bool pDisposing)
        {
            if (!mDisposed)
            {
                if (pDisposing)
                {   //this is a managed class so we do not need to do anything with non-managed resources here
                    if (mScopeExitActionEnabled && mScopeExitAction != null)
                    {
                        foreach (Delegate del in mScopeExitAction.GetInvocationList())
                        {
                            try
                            {
                                // DynamicInvoke wraps an exception from the action in a
                                // TargetInvocationException, so that wrapper is what gets logged.
                                del.DynamicInvoke();
                            }
                            catch (Exception ex)
                            {
                                cLog.Error("Dispose() exception calling ScopeExitDelegate", ex);
                            }
                        }
                    }
                }
                // Set once disposal has happened, so a second Dispose runs no exit action again.
                mDisposed = true;
            }
        }
        #endregion
    }
}
