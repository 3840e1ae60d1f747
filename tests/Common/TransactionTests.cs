/*
 * Tests ApplicationTransactionScope and ApplicationTransaction, which are layered over
 * System.Transactions. Each fact enlists a volatile Resource in the ambient Transaction, so the
 * recorded outcome shows whether the scope committed or rolled back. Queued pre-commit actions
 * change counters or lists, showing which actions ran and in what order. Nested scopes share the
 * outer transaction, an independent transaction keeps its own action queue and snapshot, and a
 * marshalled scope carries the caller's transaction and principal to another thread. Once the
 * outermost scope ends, ApplicationTransaction.Current is null and calls that need a transaction
 * throw NotInTransactionException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Transactions;
using Common.Transactions;
using Common.Transactions.Exceptions;
using Xunit;

namespace Tests.Common
{
    public class TransactionTests
    {
        // A volatile resource that records how its transaction ended.
        private class Resource : IEnlistmentNotification
        {
            /// <summary>
            /// Stays "none" until the transaction manager calls Commit or Rollback; because Prepare
            /// always votes prepared, the outcome depends only on the scope.
            /// </summary>
            public string mOutcome = "none";
            public void Prepare(PreparingEnlistment pEnlistment) { pEnlistment.Prepared(); }
            public void Commit(Enlistment pEnlistment) { mOutcome = "committed"; pEnlistment.Done(); }
            public void Rollback(Enlistment pEnlistment) { mOutcome = "rolled back"; pEnlistment.Done(); }
            public void InDoubt(Enlistment pEnlistment) { pEnlistment.Done(); }
        }

        private static Resource Enlist()
        {
            Resource lResource = new Resource();
            // Needs an ambient Transaction, so Enlist is only called inside a scope.
            Transaction.Current.EnlistVolatile(lResource, EnlistmentOptions.None);
            return lResource;
        }

        [Fact]
        public void CompletedScopeRunsPreCommitActionsOnceAndCommits()
        {
            int lRuns = 0;
            Resource lResource;
            using (ApplicationTransactionScope lScope = new ApplicationTransactionScope(true))
            {
                lResource = Enlist();
                Assert.NotNull(ApplicationTransaction.Current);
                // The two actions share the key "key", so only the first, which adds 1, is
                // expected to run; the second, which adds 10, must not.
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction("key", s => lRuns++);
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction("key", s => lRuns += 10);
                using (ApplicationTransactionScope lInner = new ApplicationTransactionScope())
                {
                    // An action with a null key, queued in the nested scope, joins the same
                    // transaction and counts toward the total.
                    ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => lRuns += 100);
                    lInner.Complete();
                }
                lScope.Complete();
            }
            // 101 is 1 from the first "key" action plus 100 from the nested action; the +10 action
            // sharing the key did not run, and no action ran twice.
            Assert.Equal(101, lRuns);
            Assert.Equal("committed", lResource.mOutcome);
            Assert.Null(ApplicationTransaction.Current);
            // Outside any scope GetInstance still returns an object, but enqueueing and
            // PrepareCommit throw NotInTransactionException.
            Assert.Throws<NotInTransactionException>(() => ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => { }));
            Assert.Throws<NotInTransactionException>(() => ApplicationTransaction.GetInstance().PrepareCommit());
        }

        [Fact]
        public void UncompletedOrFailingScopeRollsBack()
        {
            int lRuns = 0;
            Resource lResource;
            using (new ApplicationTransactionScope(true))
            {
                lResource = Enlist();
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => lRuns++);
            }
            Assert.Equal(0, lRuns);
            Assert.Equal("rolled back", lResource.mOutcome);

            // The options set the isolation level and timeout, and Transaction.Current is expected
            // to show ReadCommitted.
            using (ApplicationTransactionScope lScope = new ApplicationTransactionScope(new ApplicationTransaction.Options(IsolationLevel.ReadCommitted, TimeSpan.FromSeconds(30))))
            {
                Assert.Equal(IsolationLevel.ReadCommitted, Transaction.Current.IsolationLevel);
                lResource = Enlist();
                // Both actions throw, and the second still runs after the first fails, raising
                // lRuns from 0 to 1; Complete throws a single exception whose text holds both
                // messages, and the transaction rolls back.
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => { throw new InvalidOperationException("one"); });
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => { lRuns++; throw new ArgumentException("two"); });
                ApplicationTransactionPreCommitActionsException e = Assert.Throws<ApplicationTransactionPreCommitActionsException>(() => lScope.Complete());
                Assert.Contains("one", e.ToString());
                Assert.Contains("two", e.ToString());
            }
            Assert.Equal(1, lRuns);
            Assert.Equal("rolled back", lResource.mOutcome);
        }

        [Fact]
        public void IndependentTransactionKeepsItsOwnActions()
        {
            List<string> lRun = new List<string>();
            using (ApplicationTransactionScope lOuter = new ApplicationTransactionScope())
            {
                ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => lRun.Add("outer"));
                // The snapshot is taken before the independent scope starts; inside it the
                // snapshot differs, and afterwards the outer object is back, as Assert.Same
                // checks.
                ApplicationTransaction.SnapshotState lOuterSnapshot = ApplicationTransaction.GetInstance().GetThreadStaticSnapshot();
                using (ApplicationTransactionScope lInner = new ApplicationTransactionScope(new ApplicationTransaction.IndependentApplicationTransaction(), null))
                {
                    Assert.NotSame(lOuterSnapshot, ApplicationTransaction.GetInstance().GetThreadStaticSnapshot());
                    ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s => lRun.Add("inner"));
                    // The inner PrepareCommit runs "inner" before the outer PrepareCommit runs
                    // "outer", and "inner" appears only once, so the independent queue did not
                    // feed the outer one.
                    lInner.PrepareCommit();
                }
                Assert.Same(lOuterSnapshot, ApplicationTransaction.GetInstance().GetThreadStaticSnapshot());
                lOuter.PrepareCommit();
            }
            Assert.Equal(new[] { "inner", "outer" }, lRun);
            // A dependent transaction needs an existing transaction to attach to, so constructing
            // one outside any scope throws.
            Assert.Throws<NotInTransactionException>(() => new ApplicationTransaction.DependentApplicationTransaction());
        }

        [Fact]
        public void MarshalledScopeJoinsTheCallersTransactionOnAnotherThread()
        {
            System.Security.Principal.IPrincipal lPrevious = Thread.CurrentPrincipal;
            // The caller's principal is set so the worker can show that Enter brings it across in
            // place of the worker's own.
            Thread.CurrentPrincipal = new TestPrincipalContext("caller");
            Resource lResource;
            List<string> lSeen = new List<string>();
            try
            {
                using (ApplicationTransactionScope lScope = new ApplicationTransactionScope(true))
                {
                    lResource = Enlist();
                    // Created on the calling thread inside the scope, then entered on the worker
                    // through ComSTATransactionScope.
                    MarshalledTransactionScope lMarshalled = new MarshalledTransactionScope();
                    object lCallerSnapshot = ApplicationTransaction.GetInstance().GetThreadStaticSnapshot();
                    Exception lError = null;
                    Thread lThread = new Thread(() =>
                    {
                        try
                        {
                            Thread.CurrentPrincipal = new TestPrincipalContext("worker");
                            ComSTATransactionScope lCom = new ComSTATransactionScope();
                            lCom.Enter(lMarshalled);
                            // Records "caller" although the worker set "worker" just before,
                            // because Enter installed the caller's principal.
                            lSeen.Add(Thread.CurrentPrincipal.Identity.Name);
                            ApplicationTransaction.GetInstance().EnqueuePreCommitAction(null, s =>
                            {
                                // The action runs during lCom.Complete on the worker, before Exit,
                                // which is why its two entries fall between "caller" and "worker"
                                // in lSeen.
                                lSeen.Add(MarshalledTransactionScope.IsMarshalledDependentTransaction.ToString());
                                // The state passed to the action must be the caller's snapshot
                                // object, and the worker must be in a marshalled dependent
                                // transaction while the action runs.
                                lSeen.Add((s == lCallerSnapshot).ToString());
                            });
                            lCom.Complete();
                            lCom.Exit();
                            lSeen.Add(Thread.CurrentPrincipal.Identity.Name);
                        }
                        catch (Exception e)
                        {
                            lError = e;
                        }
                    });
                    lThread.Start();
                    // The worker's exception is kept and checked after Join because an exception
                    // on another thread would not fail the test.
                    lThread.Join();
                    Assert.Null(lError);
                    lScope.Complete();
                }
            }
            finally
            {
                Thread.CurrentPrincipal = lPrevious;
            }
            Assert.Equal("caller", lSeen[0]);
            Assert.Equal(new[] { "True", "True" }, lSeen.GetRange(1, 2));
            // After Exit the worker's own principal is back, and the resource commits with the
            // caller's scope.
            Assert.Equal("worker", lSeen[3]);
            Assert.Equal("committed", lResource.mOutcome);
        }

        [Fact]
        public void AmbientTransactionQueryReportsTheAmbientTransaction()
        {
            // Outside any TransactionScope Current is null; inside one it wraps the ambient
            // Transaction itself.
            AmbientTransactionQuery lQuery = new AmbientTransactionQuery();
            Assert.Null(lQuery.Current);
            using (new TransactionScope())
            {
                Assert.Same(Transaction.Current, lQuery.Current.Transaction);
            }
        }
    }
}
