/*
 * Registers a scope with the ApplicationTransaction singleton and, depending on the constructor,
 * opens a System.Transactions TransactionScope alongside it. Complete runs the application's
 * prepare-commit step before completing the physical scope. Dispose disposes that scope and then
 * exits the application scope, passing whether Complete was called. Callers must call Complete
 * before Dispose; disposing an uncompleted TransactionScope rolls its transaction back.
 */
using System;
using System.Transactions;

namespace Common.Transactions
{
    public class ApplicationTransactionScope : IDisposable
    {
        private bool mDisposed = false;
        private bool mIsCompleted = false;

        private TransactionScope mTxScope = null;

        /// <summary>
        /// Opens no physical scope, so Complete only marks the scope completed and PrepareCommit
        /// does the prepare step.
        /// </summary>
        public ApplicationTransactionScope()
            : this(false)
        {
        }

        public ApplicationTransactionScope(bool pStartPhysicalTransactionScope)
        {
            ApplicationTransaction.GetInstance().EnterScope(this);

            if (pStartPhysicalTransactionScope)
            {
                mTxScope = new TransactionScope();
            }
        }

        public ApplicationTransactionScope(ApplicationTransaction.Options pTxOptions)
        {
            ApplicationTransaction.GetInstance().EnterScope(this);
            // With an ambient transaction present, the options are not applied and a default scope
            // joins that transaction. They only shape a new transaction when none is ambient.
            if (Transaction.Current != null)
            {
                mTxScope = new TransactionScope();
            }
            else
            {
                if (pTxOptions.IsDefault)
                {
                    mTxScope = new TransactionScope();
                }
                else
                {
                    mTxScope = new TransactionScope(TransactionScopeOption.Required, pTxOptions.InternalOptions);
                }
            }
        }

        public ApplicationTransactionScope(ApplicationTransaction.DependentApplicationTransaction pTx) 
        {
            ApplicationTransaction.GetInstance().EnterScope(this, pTx);
            // This TransactionScope makes the given transaction ambient for its lifetime.
            mTxScope = new TransactionScope(pTx.InternalTransaction); 
        }

        public ApplicationTransactionScope(ApplicationTransaction.IndependentApplicationTransaction pTx, ApplicationTransaction.Options pTxOptions)
        {
            ApplicationTransaction.GetInstance().EnterScope(this, pTx);
            // Without options, no physical scope is opened.
            if (pTxOptions != null)
            {
                if (pTxOptions.IsDefault)
                {
                    mTxScope = new TransactionScope();
                }
                else
                {
                    mTxScope = new TransactionScope(TransactionScopeOption.Required, pTxOptions.InternalOptions);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void Complete()
        {
            if (mTxScope != null)
            {
                ApplicationTransaction.GetInstance().PrepareCommitInternal();
                mTxScope.Complete();
            }
            mIsCompleted = true;
        }

        /// <summary>
        /// Does the prepare step only when there is no physical scope; with one, Complete does it.
        /// </summary>
        public void PrepareCommit()
        {
            if (mTxScope == null)
            {
                ApplicationTransaction.GetInstance().PrepareCommitInternal();
            }
        }

        public static bool IsInTransaction
        {
            get
            {
                return (CurrentTransaction != null);
            }
        }

        /// <summary>
        /// Reports only the System.Transactions ambient transaction, not the application scope.
        /// </summary>
        public static System.Transactions.Transaction CurrentTransaction
        {
            get
            {
                return Transaction.Current;
            }
        }

        protected virtual void Dispose(bool pIsDisposing)
        {
            if (!mDisposed)
            {
                // The application scope is exited even when disposing the physical scope throws,
                // and mDisposed stops a second Dispose from exiting it twice.
                try
                {
                    if (pIsDisposing)
                    {
                        if (mTxScope != null)
                        {
                            mTxScope.Dispose();
                        }
                    }
                }
                finally
                {
                    ApplicationTransaction.GetInstance().ExitScope(mIsCompleted);
                    mDisposed = true;
                }
            }
        }
    }
}
