/*
 * Lets a COM client open, complete and close a transaction scope on its own thread, optionally
 * joining a transaction marshalled in from elsewhere. Enter sets up state in three fields,
 * Complete marks the scopes complete, and Exit disposes whatever Enter created. Calls are
 * therefore expected in Enter, Complete, Exit order on one instance. When a marshalled scope is
 * given, its principal context is bound to the thread and its System.Transactions transaction is
 * joined. If no application transaction existed beforehand, its snapshot replaces the thread's
 * own.
 */
using System;
using Common.Logging;
using Common.Threading;
using System.Runtime.InteropServices;
using System.Transactions;

namespace Common.Transactions
{
    [ComVisible(true)]
    [Guid("B08B7824-13BF-471f-8CC9-7F3297BB094A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComSTATransactionScope))]
    public class ComSTATransactionScope : IComSTATransactionScope
    {
        #region Constants

        private static readonly ILog cLog = LogFactory.GetLogger(typeof (ComSTATransactionScope));

        #endregion
        #region Private Members
        private ApplicationTransactionScope mAppTxScope;
        private TransactionScope mTxScope;
        private IDisposable mPrincipalGuard;
        #endregion

        public void Enter(IMarshalledTransactionScope pScope)
        {
            // Only scopes that implement the internal interface carry a principal context and a
            // snapshot; other scopes can still supply a transaction through Current.
            IMarshalledTransactionScopeInternal scopeInternal = pScope as IMarshalledTransactionScopeInternal;

            if (scopeInternal != null)
            {
                IPrincipalContext principalContext = scopeInternal.PrincipalContext;

                if (principalContext != null)
                {
                    mPrincipalGuard = principalContext.ConstructThreadGuard();
                }
            }

            // Checked before Enter() runs, so it reflects whether an application transaction
            // existed before this component created its own scope.
            Boolean isOutermostScope = (ApplicationTransaction.Current == null);

            Enter();

            if (pScope != null)
            {
                Transaction tx = pScope.Current as Transaction;
                if (tx != null)
                {
                    // Joins the marshalled transaction. A TransactionScope must be disposed on the
                    // thread that created it, so Exit has to run on the same thread as Enter.
                    mTxScope = new TransactionScope(tx);
                }

                // If when we began, there was no transaction snapshot. Set the snapshot on this component
                if (isOutermostScope)
                {
                    ApplicationTransaction txContext = ApplicationTransaction.Current;
                    if (txContext != null && scopeInternal != null)
                    {
                        txContext.OverrideThreadStaticSnapshot(scopeInternal.TxSnapshot);
                    }
                }
            }
        }

        public void Enter()
        {
            mAppTxScope = new ApplicationTransactionScope();
            // Registers a pre-commit action that sets the marshalled-dependent-transaction flag to
            // true; Complete later sets the flag to false after PrepareCommit.
            ApplicationTransaction.GetInstance().EnqueuePreCommitAction(
                    null,
                    delegate(ApplicationTransaction.SnapshotState pSnapshotState)
                    {
                        MarshalledTransactionScope.IndicateMarshalledDependentTransaction(true);
                    });
        }

        public void Complete()
        {
            if (mTxScope != null)
            {
                // The order is PrepareCommit first, then the flag is cleared, then the joined
                // TransactionScope is completed, and the application scope completes last.
                ApplicationTransaction.GetInstance().PrepareCommit();
                MarshalledTransactionScope.IndicateMarshalledDependentTransaction(false);
                mTxScope.Complete();
            }
            if (mAppTxScope != null)
            {
                mAppTxScope.Complete();
            }
        }

        public void Exit()
        {
            // Disposes in reverse order of creation: the joined transaction scope, then the
            // application scope, then the principal guard. Fields are nulled so a repeated Exit
            // does nothing.
            if (mTxScope != null)
            {
                mTxScope.Dispose();
                mTxScope = null;
            }
            if (mAppTxScope != null)
            {
                mAppTxScope.Dispose();
                mAppTxScope = null;
            }
            if (mPrincipalGuard != null)
            {
                mPrincipalGuard.Dispose();
                mPrincipalGuard = null;
            }
        }
    }
}
