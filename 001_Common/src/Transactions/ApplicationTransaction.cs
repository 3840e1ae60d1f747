using System;
using System.Collections.Generic;
using System.Transactions;
using Common.Transactions.Exceptions;

namespace Common.Transactions
{
    /// <summary>
    /// The application side of a transaction: the scopes a thread has open, the actions queued to
    /// run before commit and the snapshot they run against. One shared instance; everything it
    /// keeps is per thread.
    /// </summary>
    public class ApplicationTransaction
    {
        public delegate void PreCommitAction(SnapshotState pSnapshotState);

        /// <summary>
        /// The state of one transaction as the pre-commit actions see it; a marshalled scope carries
        /// it to another thread.
        /// </summary>
        public class SnapshotState
        {
            internal SnapshotState()
            {
            }
        }

        /// <summary>
        /// Transaction options; the parameterless one leaves the defaults.
        /// </summary>
        public class Options
        {
            private readonly bool mIsDefault;
            private readonly TransactionOptions mOptions;

            public Options()
            {
                mIsDefault = true;
            }

            public Options(IsolationLevel pIsolationLevel, TimeSpan pTimeout)
            {
                mOptions.IsolationLevel = pIsolationLevel;
                mOptions.Timeout = pTimeout;
            }

            public bool IsDefault
            {
                get { return mIsDefault; }
            }

            public TransactionOptions InternalOptions
            {
                get { return mOptions; }
            }
        }

        /// <summary>
        /// Captures the ambient transaction so that a scope on another thread can join it.
        /// </summary>
        public class DependentApplicationTransaction
        {
            private readonly Transaction mTransaction;

            public DependentApplicationTransaction()
            {
                if (Transaction.Current == null)
                {
                    throw new NotInTransactionException("There is no ambient transaction to depend on");
                }
                mTransaction = Transaction.Current.Clone();
            }

            public Transaction InternalTransaction
            {
                get { return mTransaction; }
            }
        }

        /// <summary>
        /// Starts a transaction state of its own for the scope it is entered with.
        /// </summary>
        public class IndependentApplicationTransaction
        {
            public IndependentApplicationTransaction()
            {
            }
        }

        /// <summary>
        /// One transaction state: how many scopes are open in it, its queued actions and snapshot.
        /// </summary>
        public class TransactionStateImpl : IDependentTransactionState
        {
            internal int mScopeCount;
            internal readonly List<KeyValuePair<object, PreCommitAction>> mPreCommitActions = new List<KeyValuePair<object, PreCommitAction>>();
            internal SnapshotState mSnapshot = new SnapshotState();

            public bool IsMarshalledDependentTransaction { get; set; }
        }

        private static readonly ApplicationTransaction sInstance = new ApplicationTransaction();

        /// <summary>
        /// The thread's transaction states, innermost on top; an independent transaction pushes one.
        /// </summary>
        [ThreadStatic]
        private static Stack<TransactionStateImpl> sStates;

        private ApplicationTransaction()
        {
        }

        public static ApplicationTransaction GetInstance()
        {
            return sInstance;
        }

        /// <summary>
        /// The shared instance while the calling thread is inside an application transaction scope.
        /// </summary>
        public static ApplicationTransaction Current
        {
            get { return CurrentState == null ? null : sInstance; }
        }

        private static TransactionStateImpl CurrentState
        {
            get { return (sStates == null || sStates.Count == 0) ? null : sStates.Peek(); }
        }

        private static TransactionStateImpl RequiredState
        {
            get
            {
                TransactionStateImpl lState = CurrentState;
                if (lState == null)
                {
                    throw new NotInTransactionException("The thread is not inside an application transaction scope");
                }
                return lState;
            }
        }

        public ITransactionState TransactionState
        {
            get { return CurrentState; }
        }

        public void EnterScope(ApplicationTransactionScope pScope)
        {
            TransactionStateImpl lState = CurrentState;
            if (lState == null)
            {
                lState = PushState();
            }
            lState.mScopeCount++;
        }

        public void EnterScope(ApplicationTransactionScope pScope, DependentApplicationTransaction pTx)
        {
            EnterScope(pScope);
        }

        public void EnterScope(ApplicationTransactionScope pScope, IndependentApplicationTransaction pTx)
        {
            PushState().mScopeCount++;
        }

        private static TransactionStateImpl PushState()
        {
            if (sStates == null)
            {
                sStates = new Stack<TransactionStateImpl>();
            }
            TransactionStateImpl lState = new TransactionStateImpl();
            sStates.Push(lState);
            return lState;
        }

        /// <summary>
        /// Closes the innermost scope; the outermost scope of a state drops the state with its
        /// queued actions and snapshot.
        /// </summary>
        public void ExitScope(bool pCompleted)
        {
            TransactionStateImpl lState = RequiredState;
            lState.mScopeCount--;
            if (lState.mScopeCount <= 0)
            {
                sStates.Pop();
            }
        }

        /// <summary>
        /// Queues an action to run before commit; an action under a key already queued is left out.
        /// </summary>
        public void EnqueuePreCommitAction(object pKey, PreCommitAction pAction)
        {
            TransactionStateImpl lState = RequiredState;
            if (pKey != null && lState.mPreCommitActions.Exists(p => pKey.Equals(p.Key)))
            {
                return;
            }
            lState.mPreCommitActions.Add(new KeyValuePair<object, PreCommitAction>(pKey, pAction));
        }

        public void PrepareCommit()
        {
            PrepareCommitInternal();
        }

        /// <summary>
        /// Runs each queued action once, in order, with the current snapshot; the exceptions they
        /// throw come back together afterwards.
        /// </summary>
        internal void PrepareCommitInternal()
        {
            TransactionStateImpl lState = RequiredState;
            List<Exception> lExceptions = new List<Exception>();
            while (lState.mPreCommitActions.Count > 0)
            {
                PreCommitAction lAction = lState.mPreCommitActions[0].Value;
                lState.mPreCommitActions.RemoveAt(0);
                try
                {
                    lAction(lState.mSnapshot);
                }
                catch (Exception e)
                {
                    lExceptions.Add(e);
                }
            }
            if (lExceptions.Count > 0)
            {
                throw new ApplicationTransactionPreCommitActionsException("Pre-commit actions failed", lExceptions);
            }
        }

        public SnapshotState GetThreadStaticSnapshot()
        {
            TransactionStateImpl lState = CurrentState;
            return lState == null ? null : lState.mSnapshot;
        }

        /// <summary>
        /// Makes a snapshot taken on another thread the one this thread's actions run against.
        /// </summary>
        public void OverrideThreadStaticSnapshot(object pSnapshot)
        {
            RequiredState.mSnapshot = pSnapshot as SnapshotState;
        }
    }
}
