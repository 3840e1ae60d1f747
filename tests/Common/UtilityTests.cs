/*
 * Tests assorted utilities: the exception-tolerant event dispatcher and its aggregate exception,
 * exception copying, WeakEvent, keyed locks held in memory or through a named mutex,
 * OperationScopeGuard, the emitted-IL helpers of DynamicEmitCompiler, and NumericStringLength
 * arithmetic. The static lists sWide and sCalls collect calls made by static handlers. The
 * thread-based lock tests treat a 300 ms wait that times out as proof of blocking, and a 5 s wait
 * that succeeds as proof of release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Common.Exceptions;
using Common.Reflection.Emit;
using Common.Utility;
using Common.Utility.GenericHelpers;
using log4net.Appender;
using log4net.Core;
using Xunit;

namespace Tests.Common
{
    public class UtilityTests
    {
        /// <summary>
        /// Delegates of different arity, used to show that the dispatcher works for two, five or
        /// one parameters.
        /// </summary>
        public delegate void TwoArgs(string pName, int pValue);
        public delegate void FiveArgs(int p1, int p2, int p3, int p4, int p5);
        public delegate void OneText(string pText);
        private static readonly List<object> sWide = new List<object>();
        /// <summary>
        /// Takes object while OneText passes a string, so the dispatcher must cope with a handler
        /// whose parameter type is wider than the delegate's.
        /// </summary>
        private static void Wide(object pValue) { sWide.Add(pValue); }

        [Fact]
        public void SafeEventDispatcherRunsEveryHandlerAndLogsOrRethrows()
        {
            MemoryAppender lAppender = LogCapture.Start();
            List<string> lCalls = new List<string>();
            // The first handler always throws and the second records name plus value, so each Fire
            // shows whether later handlers still run after a failure.
            TwoArgs lEvent = (n, v) => { throw new InvalidOperationException("first " + n); };
            lEvent += (n, v) => lCalls.Add(n + v);

            // The default dispatcher logs one Error event and still runs the second handler,
            // giving "a1".
            new SafeEventDispatcher<TwoArgs>(lEvent).Fire("a", 1);
            Assert.Equal(new[] { "a1" }, lCalls);
            Assert.Single(lAppender.GetEvents(), e => e.Level == Level.Error);

            // With false, the dispatcher still runs every handler, adding "b2", and then throws
            // one MulticastEventDispatchException whose message appends each failure after "; ".
            MulticastEventDispatchException e1 = Assert.Throws<MulticastEventDispatchException>(() => new SafeEventDispatcher<TwoArgs>(lEvent, false).Fire("b", 2));
            Assert.Equal(new[] { "a1", "b2" }, lCalls);
            Assert.Equal("Fire() exception; first b", e1.Message);

            int lSum = 0;
            // All five arguments must reach the handler: 1 + 2 + 3 + 4 + 5 = 15.
            new SafeEventDispatcher<FiveArgs>((a, b, c, d, e) => lSum = a + b + c + d + e).Fire(1, 2, 3, 4, 5);
            Assert.Equal(15, lSum);

            new SafeEventDispatcher<OneText>(new OneText(Wide)).Fire("wide");
            Assert.Equal(new object[] { "wide" }, sWide);
        }

        [Fact]
        public void MulticastEventDispatchExceptionSurvivesBinarySerialization()
        {
            // The message is built from the base text followed by each added exception's message,
            // separated by "; ", and it must survive a BinaryFormatter round trip.
            MulticastEventDispatchException lEx = new MulticastEventDispatchException("Fire() exception");
            lEx.Add(new ArgumentException("one"));
            lEx.Add(new InvalidOperationException("two"));
            MemoryStream lStream = new MemoryStream();
            new BinaryFormatter().Serialize(lStream, lEx);
            lStream.Position = 0;
            Assert.Equal("Fire() exception; one; two", ((Exception)new BinaryFormatter().Deserialize(lStream)).Message);
        }

        [Fact]
        public void MarshalableExceptionContextRethrowsACopyEachTime()
        {
            ArgumentException lOriginal = new ArgumentException("bad value", "pName");
            // Every Rethrow throws a new ArgumentException, distinct from the original and from
            // the previous throw, with the same message and ParamName.
            MarshalableExceptionContext lContext = new MarshalableExceptionContext(lOriginal);
            ArgumentException lFirst = Assert.Throws<ArgumentException>(() => lContext.Rethrow());
            ArgumentException lSecond = Assert.Throws<ArgumentException>(() => lContext.Rethrow());
            Assert.NotSame(lOriginal, lFirst);
            Assert.NotSame(lFirst, lSecond);
            Assert.Equal("pName", lSecond.ParamName);
            Assert.Equal(lOriginal.Message, lFirst.Message);
        }

        public class Subscriber
        {
            public int mCalls;
            public void OnChanged(object pSender, EventArgs pArgs) { mCalls++; }
        }

        /// <summary>
        /// Carries a number so the typed event can show that its arguments object reaches the
        /// handler.
        /// </summary>
        public class CountArgs : EventArgs { public int mCount; }

        // Subscribed on a thread of its own, so no stack still holds the subscriber when it is collected.
        private static WeakReference SubscribeCollectable(WeakEvent<EventHandler> pEvent)
        {
            WeakReference lReference = null;
            Thread lThread = new Thread(() =>
            {
                Subscriber lSubscriber = new Subscriber();
                pEvent.Add(lSubscriber.OnChanged);
                lReference = new WeakReference(lSubscriber);
            });
            lThread.Start();
            lThread.Join();
            return lReference;
        }

        [Fact]
        public void WeakEventFiresToLiveSubscribersOnly()
        {
            WeakEvent<EventHandler> lEvent = new WeakEvent<EventHandler>(s => s.Handle);
            // Firing with no subscribers must do nothing and not throw.
            lEvent.Fire(this, EventArgs.Empty);

            Subscriber lSubscriber = new Subscriber();
            lEvent += lSubscriber.OnChanged;
            lEvent.Fire(this, EventArgs.Empty);
            Assert.Equal(1, lSubscriber.mCalls);
            // After removal a further Fire leaves the count at 1 and the invocation list empty.
            lEvent -= lSubscriber.OnChanged;
            lEvent.Fire(this, EventArgs.Empty);
            Assert.Equal(1, lSubscriber.mCalls);
            Assert.Empty(lEvent.GetInvocationList());

            // Only a weak reference to the subscriber survives, so after a full collection it is
            // gone; Fire then drops the dead entry, leaving the invocation list empty.
            WeakReference lGone = SubscribeCollectable(lEvent);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(lGone.IsAlive);
            lEvent.Fire(this, EventArgs.Empty);
            Assert.Empty(lEvent.GetInvocationList());

            WeakEvent<EventHandler<CountArgs>> lTyped = new WeakEvent<EventHandler<CountArgs>>(s => s.Handle);
            int lSeen = 0;
            // The CountArgs object is passed through unchanged, so mCount 4 arrives as 4.
            lTyped.Add((s, a) => lSeen = a.mCount);
            lTyped.Fire(this, new CountArgs { mCount = 4 });
            Assert.Equal(4, lSeen);
        }

        [Fact]
        public void ObjectLockDictionaryBlocksOnlyTheSameKey()
        {
            ObjectLockDictionary<string, object> lLocks = new ObjectLockDictionary<string, object>();
            // Taking "a" returns 1 and does not stop another thread from locking and unlocking
            // "b".
            Assert.Equal(1, lLocks.Lock("a"));
            bool lOtherKey = false;
            Thread lOther = new Thread(() => { lLocks.Lock("b"); lOtherKey = true; lLocks.Unlock("b"); });
            lOther.Start();
            Assert.True(lOther.Join(5000));
            Assert.True(lOtherKey);

            ManualResetEvent lGotSameKey = new ManualResetEvent(false);
            // A second thread asking for "a" must still be waiting after 300 ms, and only
            // Unlock("a"), which returns 1 here, lets it through.
            Thread lSame = new Thread(() => { lLocks.Lock("a"); lGotSameKey.Set(); lLocks.Unlock("a"); });
            lSame.Start();
            Assert.False(lGotSameKey.WaitOne(300));
            Assert.Equal(1, lLocks.Unlock("a"));
            Assert.True(lGotSameKey.WaitOne(5000));
            lSame.Join();
        }

        [Fact]
        public void FileLockDictionaryLocksAPathWithANamedMutex()
        {
            // Two dictionaries share nothing but the mutex name made from the path.
            string lFolder = "Data" + Guid.NewGuid().ToString("N");
            // Backslashes and mixed case here, forward slashes and different case in the other
            // thread, are expected to name the same lock, and the random folder keeps parallel
            // runs apart.
            FileLockDictionary lFirst = new FileLockDictionary();
            Assert.Equal(1, lFirst.Lock(@"C:\" + lFolder + @"\Report.txt"));
            ManualResetEvent lGotIt = new ManualResetEvent(false);
            Thread lOther = new Thread(() =>
            {
                FileLockDictionary lSecond = new FileLockDictionary();
                lSecond.Lock("c:/" + lFolder.ToLower() + "/REPORT.TXT");
                lGotIt.Set();
                lSecond.Unlock("c:/" + lFolder.ToLower() + "/REPORT.TXT");
            });
            lOther.Start();
            Assert.False(lGotIt.WaitOne(300));
            // Unlock returns 0 here, and only then may the other thread acquire the path.
            Assert.Equal(0, lFirst.Unlock(@"C:\" + lFolder + @"\Report.txt"));
            Assert.True(lGotIt.WaitOne(5000));
            Assert.True(lOther.Join(5000));
        }

        [Fact]
        public void OperationScopeGuardRunsEnterOnceAndEveryExitAction()
        {
            LogCapture.Start();
            List<string> lCalls = new List<string>();
            // The enter action runs at construction; disposal must not let the throwing exit
            // action escape, and the list ends as "enter", "exit 2", "exit 3".
            using (OperationScopeGuard lGuard = new OperationScopeGuard(() => lCalls.Add("enter"), () => { throw new InvalidOperationException("exit"); }))
            {
                lGuard.ExitAction = () => lCalls.Add("exit 2");
                lGuard.ExitActionDisposable = new OperationScopeGuard(() => lCalls.Add("exit 3"));
            }
            Assert.Equal(new[] { "enter", "exit 2", "exit 3" }, lCalls);

            // The one-argument constructor takes an exit action, as "exit 3" shows; after
            // DisableExitAction, Dispose adds nothing, so the count stays 3.
            OperationScopeGuard lDisabled = new OperationScopeGuard(() => lCalls.Add("never"));
            lDisabled.DisableExitAction();
            lDisabled.Dispose();
            Assert.Equal(3, lCalls.Count);
        }

        public class Target
        {
            /// <summary>
            /// A private field, a private property and a private constructor, reachable here only
            /// through the emitted handlers.
            /// </summary>
            private int mSecret = 3;
            private string Name { get; set; }
            private Target() { Name = "made"; }
            public int Secret { get { return mSecret; } }
        }

        // The multi-call handler calls the handlers' methods without a target, so they are static.
        private static readonly List<string> sCalls = new List<string>();
        private static void NameFirst(string pName, int pValue) { sCalls.Add(pName + pValue); }
        private static void ValueFirst(string pName, int pValue) { sCalls.Add(pValue + pName); }
        /// <summary>
        /// The long literal keeps the multiplication in 64 bits, so 9 gives 90,000,000,000 without
        /// int overflow.
        /// </summary>
        private static long Scaled(int pValue) { return pValue * 10000000000L; }

        [Fact]
        public void DynamicEmitCompilerReachesPrivateMembers()
        {
            // Builds Target through its private constructor, so Name starts as "made".
            Target lTarget = DynamicEmitCompiler.CreateInstantiateObjectHandler<Target>(typeof(Target), typeof(Target))();
            System.Reflection.BindingFlags lPrivate = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            System.Reflection.FieldInfo lField = typeof(Target).GetField("mSecret", lPrivate);
            System.Reflection.PropertyInfo lProperty = typeof(Target).GetProperty("Name", lPrivate);

            DynamicEmitCompiler.CreateSetHandler<Target, int>(typeof(Target), lField)(lTarget, 9);
            Assert.Equal(9, DynamicEmitCompiler.CreateGetHandler<int, Target>(typeof(Target), lField)(lTarget));
            // A getter typed object returns the field boxed, which is still equal to 9.
            Assert.Equal(9, DynamicEmitCompiler.CreateGetHandler<object, Target>(typeof(Target), lField)(lTarget));
            Assert.Equal("made", DynamicEmitCompiler.CreateGetHandler<string, Target>(typeof(Target), lProperty, null)(lTarget));
            DynamicEmitCompiler.CreateSetHandler<Target, string>(typeof(Target), lProperty, null)(lTarget, "set");
            Assert.Equal("set", DynamicEmitCompiler.CreateGetHandler<object, Target>(typeof(Target), lProperty, null)(lTarget));
            // The getter reads Secret (9) and passes it through Scaled, returning the boxed long
            // 90,000,000,000.
            Assert.Equal(90000000000L, DynamicEmitCompiler.CreateGetHandler<object, Target>(typeof(Target), typeof(Target).GetProperty("Secret"),
                typeof(UtilityTests).GetMethod("Scaled", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))(lTarget));

            sCalls.Clear();
            // The handler calls each listed method in order with the same arguments, producing
            // "x1" and then "1x".
            ParameterizedDelegate<string, int> lBoth = DynamicEmitCompiler.CreateMultiCallHandler<string, int>(typeof(Target),
                new List<ParameterizedDelegate<string, int>> { NameFirst, ValueFirst });
            lBoth("x", 1);
            Assert.Equal(new[] { "x1", "1x" }, sCalls);

            // The cast returns the object when it is a Target and null otherwise; asking again for
            // the same type returns the same delegate instance.
            ParameterizedReturnDelegate<Target, object> lCast = DynamicEmitCompiler.DynamicCast<Target>(typeof(Target));
            Assert.Same(lTarget, lCast(lTarget));
            Assert.Null(lCast("not a target"));
            Assert.Same(lCast, DynamicEmitCompiler.DynamicCast<Target>(typeof(Target)));
        }

        [Fact]
        public void NumericStringLengthSizesAndLimits()
        {
            // Two digits (up to 99) fit in 1 byte, and three digits (up to 999) need 2 bytes,
            // signed or not.
            Assert.Equal(0, NumericStringLength.GetMaxByteSizeFromNumericStringLength(0));
            Assert.Equal(1, NumericStringLength.GetMaxByteSizeFromNumericStringLength(2));
            Assert.Equal(2, NumericStringLength.GetMaxByteSizeFromNumericStringLength(3));
            Assert.Equal(2, NumericStringLength.GetSignedMaxByteSizeFromNumericStringLength(3));
            // 1 byte holds every 2-digit number but not every 3-digit one (max 255); 4 bytes
            // guarantee 9 digits (max 4,294,967,295); signed, 1 byte still guarantees 2 digits
            // (max 127).
            Assert.Equal(2, NumericStringLength.GetMaxGuaranteedNumericStringLengthFromByteSize(1));
            Assert.Equal(9, NumericStringLength.GetMaxGuaranteedNumericStringLengthFromByteSize(4));
            Assert.Equal(2, NumericStringLength.GetMaxSignedGuaranteedNumericStringLengthFromByteSize(1));
            // Assert.Throws needs the exact type, so these out-of-range inputs must throw a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => NumericStringLength.GetMaxByteSizeFromNumericStringLength(309));
            Assert.Throws<Exception>(() => NumericStringLength.GetSignedMaxByteSizeFromNumericStringLength(309));
            Assert.Throws<Exception>(() => NumericStringLength.GetMaxGuaranteedNumericStringLengthFromByteSize(128));
        }
    }
}
