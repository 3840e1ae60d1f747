/*
 * At construction on the calling thread, captures the ambient System.Transactions transaction, an
 * application-level thread-static snapshot and a clone of the thread's principal context. It then
 * exposes them through a by-reference remotable object. The public interface hands out only the
 * transaction; the snapshot and principal are reachable only through the internal interface's
 * explicit members. Two static members set and read a flag marking the current application
 * transaction state as a marshalled dependent transaction.
 */
using System;
using System.Transactions;
using Common.Logging;
using Common.Threading;

namespace Common.Transactions
{
    /// <summary>
    /// This class supports marshalling transactions to a remote service by capturing the current transaction,
    /// its thread-static snapshot and the principal context of the calling thread.
    /// </summary>
    public class MarshalledTransactionScope: MarshalByRefObject, IMarshalledTransactionScope, IMarshalledTransactionScopeInternal
    {
        private Transaction mTx = null;
        private object mTxSnapshot;
        private IPrincipalContext mPrincipalContext;
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(MarshalledTransactionScope));

        public MarshalledTransactionScope()
        {
            // Stays null when the thread principal is not an IPrincipalContext; otherwise it holds
            // whatever Clone returns cast back, so a clone of another type also leaves it null.
            mPrincipalContext = System.Threading.Thread.CurrentPrincipal as IPrincipalContext;
            if (mPrincipalContext != null)
            {
                mPrincipalContext = mPrincipalContext.Clone() as IPrincipalContext;
            }

            // Null when this thread has no ambient transaction.
            mTx = Transaction.Current;
            mTxSnapshot = ApplicationTransaction.GetInstance().GetThreadStaticSnapshot();
        }

        internal static void IndicateMarshalledDependentTransaction(bool pIsMarshalledDependendTransaction)
        {
            ApplicationTransaction aTx = ApplicationTransaction.Current;
            if (aTx == null)
            {
                return;
            }

            ITransactionState aState = aTx.TransactionState;
            if (aState == null)
            {
                return;
            }

            // Only the concrete state class takes the flag; with no current transaction, no state
            // or another state type, the call does nothing.
            if (aState as ApplicationTransaction.TransactionStateImpl != null)
            {
                ((ApplicationTransaction.TransactionStateImpl)aState).IsMarshalledDependentTransaction = pIsMarshalledDependendTransaction;
            }
        }

        /// <summary>
        /// Get whether current transaction state (if within a transaction at all!) is dependent and marshalled.
        /// </summary>
        public static bool IsMarshalledDependentTransaction
        {
            get
            {
                ApplicationTransaction aTx = ApplicationTransaction.Current;
                if (aTx == null)
                {
                    return false;
                }

                // Reading goes through the dependent-state interface, so any state implementing it
                // answers, not only the class the setter writes to.
                IDependentTransactionState aDependentTx = aTx.TransactionState as IDependentTransactionState;
                if (aDependentTx == null)
                {
                    // non dependent transaction
                    return false;
                }

                return aDependentTx.IsMarshalledDependentTransaction;
            }
        }

        #region IMarshalledTransactionScope Members

        public object Current
        {
            get
            {
                return mTx;
            }
        }

        #endregion

        #region IMarshalledTransactionScopeInternal Members

        object IMarshalledTransactionScopeInternal.TxSnapshot
        {
            get
            {
                return mTxSnapshot;
            }
        }

        IPrincipalContext IMarshalledTransactionScopeInternal.PrincipalContext
        {
            get
            {
                return mPrincipalContext;
            }
        }
        #endregion
    }
}
