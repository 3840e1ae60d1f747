/*
 * Tests for paging, singleton and visitor helpers. A static page function over the numbers 0 to 7
 * records each token it is asked for, so a test can check both the flattened items and which pages
 * were fetched. The visitor classes append to a list that the asserts compare in order. Static
 * state is shared across tests: sTokens is cleared before use, and Lazy.sCreated must still be
 * zero when the singleton test starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Patterns.Paging;
using Common.Patterns.Singleton;
using Common.Patterns.Visitor;
using Xunit;

namespace Tests.Common
{
    public class PatternsTests
    {
        // Pages of three items over 0..7; the token is the next start.
        private static readonly List<int> sTokens = new List<int>();
        /// <summary>
        /// Returns the items from pToken up to pToken + pPageSize, capped at 8, and reports more
        /// pages while that end is below 8; the end also becomes the next token. For example, token
        /// 6 with size 3 gives end 8, items 6 and 7, and no more pages.
        /// </summary>
        private static PageResult<int, int> Page(int pToken, int pPageSize)
        {
            sTokens.Add(pToken);
            int lEnd = Math.Min(pToken + pPageSize, 8);
            return new PageResult<int, int>(Enumerable.Range(pToken, lEnd - pToken), lEnd < 8, lEnd);
        }

        [Fact]
        public void PagingEnumerableFlattensPagesInOrder()
        {
            sTokens.Clear();
            // t => 8 - t gives the number of items left from a token, so Count from start token 0
            // is expected to be 8.
            PagingEnumerable<int, int> lItems = new PagingEnumerable<int, int>(3, 0, Page, t => 8 - t);
            Assert.Equal(Enumerable.Range(0, 8), lItems.ToList());
            // Three fetches, at tokens 0, 3 and 6; the last page reports no more, so no fourth
            // call is made.
            Assert.Equal(new[] { 0, 3, 6 }, sTokens);
            Assert.Equal(8, lItems.Count);
            // Pager yields whole pages of sizes 3, 3 and 2. With a null count function its Count
            // is expected to throw NotSupportedException.
            Assert.Equal(new[] { 3, 3, 2 }, new Pager<int, int>(3, 0, Page, null).Select(p => p.Count()));
            Assert.Throws<NotSupportedException>(() => new Pager<int, int>(3, 0, Page, null).Count);
        }

        [Fact]
        public void PagingEnumeratorSkipsEmptyPagesResetsAndRejectsNull()
        {
            // The first page is empty but reports more to come, so MoveNext must fetch token 1 and
            // find 42 rather than stop.
            PageFunc<int, int> lPages = (t, n) => t == 0 ? new PageResult<int, int>(new int[0], true, 1)
                : new PageResult<int, int>(new[] { 42 }, false, 2);
            PagingEnumerator<int, int> lEnumerator = new PagingEnumerator<int, int>(lPages, 5, 0);
            Assert.True(lEnumerator.MoveNext());
            Assert.Equal(42, lEnumerator.Current);
            Assert.False(lEnumerator.MoveNext());
            // Reset restarts from the initial token 0, so the empty page is skipped again.
            lEnumerator.Reset();
            Assert.True(lEnumerator.MoveNext());
            Assert.Equal(42, lEnumerator.Current);

            // When a later page comes back null, MoveNext throws InvalidOperationException.
            PagingEnumerator<int, int> lNull = new PagingEnumerator<int, int>((t, n) => t == 0 ? new PageResult<int, int>(new int[0], true, 1) : null, 5, 0);
            Assert.Throws<InvalidOperationException>(() => lNull.MoveNext());
        }

        public class Shared { }
        public class Hidden { private Hidden() { } }
        /// <summary>
        /// Counts constructions, so the test can show that LazySingleton builds nothing until
        /// Instance is first read.
        /// </summary>
        public class Lazy { public static int sCreated; public Lazy() { sCreated++; } }
        public class SharedSingleton : Singleton<Shared> { }
        public class HiddenSingleton : SingletonNonPublicCtor<Hidden> { }
        public class LazyOne : LazySingleton<Lazy> { }

        [Fact]
        public void SingletonsHandOutOneInstance()
        {
            Assert.Same(SharedSingleton.Instance, SharedSingleton.Instance);
            Assert.NotNull(HiddenSingleton.Instance);
            Assert.Same(HiddenSingleton.Instance, HiddenSingleton.Instance);
            Assert.Equal(0, Lazy.sCreated);
            Assert.Same(LazyOne.Instance, LazyOne.Instance);
            Assert.Equal(1, Lazy.sCreated);

            int lCalls = 0;
            // A null result is not kept: the first read gets null, the second calls again and gets
            // "made", and the third reuses it, so there are two calls in all.
            LazyInitializer<string> lInit = new LazyInitializer<string>(() => ++lCalls == 1 ? null : "made");
            Assert.Null(lInit.Instance);
            Assert.Equal("made", lInit.Instance);
            Assert.Equal("made", lInit.Instance);
            Assert.Equal(2, lCalls);
        }

        public class Part : IBaseVisitable<Part>
        {
            /// <summary>
            /// Casts to the test Visitor and records "base", so a test can see that VisitBase
            /// reached BaseAccept.
            /// </summary>
            public void BaseAccept(IVisitor pVisitor) { ((Visitor)pVisitor).mSeen.Add("base"); }
        }

        public class Visitor : VisitorBase, IVisitor<string>
        {
            public List<string> mSeen = new List<string>();
            public void Visit(string pObj) { mSeen.Add("string " + pObj); }
            /// <summary>
            /// Visit(5) has no IVisitor&lt;int&gt; to match, so it is expected to land here.
            /// </summary>
            protected override void VisitDefault<TVisitable>(TVisitable pObj) { mSeen.Add("default " + pObj); }
            public void Base(Part pPart) { VisitBase(pPart); }
        }

        [Fact]
        public void VisitorBaseDispatchesToTypedDefaultAndBase()
        {
            Visitor lVisitor = new Visitor();
            lVisitor.Visit("a");
            lVisitor.Visit(5);
            lVisitor.Base(new Part());
            Assert.Equal(new[] { "string a", "default 5", "base" }, lVisitor.mSeen);
        }

        public class Types : TypeVisitor<Types>
        {
            public List<string> mSeen = new List<string>();
            /// <summary>
            /// One method can carry several tags; int and long both route here, while an untagged
            /// type goes to InvocationNotFound.
            /// </summary>
            [TypeVisitorMethod(typeof(int))]
            [TypeVisitorMethod(typeof(long))]
            private void Numbers(Type pType) { mSeen.Add("number " + pType.Name); }
            protected override void InvocationNotFound(Type pType) { mSeen.Add("none " + pType.Name); }
            public void Run(Type pType) { Visit(pType); }
        }

        [Fact]
        public void TypeVisitorCallsTheTaggedMethod()
        {
            Types lVisitor = new Types();
            lVisitor.Run(typeof(int));
            lVisitor.Run(typeof(long));
            lVisitor.Run(typeof(string));
            Assert.Equal(new[] { "number Int32", "number Int64", "none String" }, lVisitor.mSeen);
        }
    }
}
