/*
 * Walks a paged source by calling a page function with a continuation token and the page size,
 * starting from an initial token. It can also report a total through a count function, which is
 * called with that same initial token.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Collections;

namespace Common.Patterns.Paging
{
    public abstract class AbstractPager<TItem, TToken> : ICountable
    {
        private readonly int mPageSize;
        private readonly TToken mInitialToken;
        private readonly PageFunc<TItem, TToken> mPageFunc;
        private readonly CountFunc<TToken> mCountFunc;

        public AbstractPager(int pPageSize, TToken pInitialToken,
            PageFunc<TItem, TToken> pPageFunc, CountFunc<TToken> pCountFunc)
        {
            mPageSize = pPageSize;
            mInitialToken = pInitialToken;
            mPageFunc = pPageFunc;
            mCountFunc = pCountFunc;
        }

        public int Count
        {
            get
            {
                // Without a count function the count is unsupported; with one, every read calls it
                // again and nothing is cached.
                if (mCountFunc == null)
                {
                    throw new System.NotSupportedException();
                }
                return mCountFunc.Invoke(mInitialToken);
            }
        }

        protected IEnumerable<IEnumerable<TItem>> GetPages()
        {
            // The seed result is never yielded; it only supplies the initial token as NextToken.
            // Because the loop is do-while, the page function is called at least once, even for an
            // empty source, and the last page, whose IsMore is false, is still yielded.
            var lResult = new PageResult<TItem, TToken>(Enumerable.Empty<TItem>(),
                true /*pretend*/, mInitialToken);

            do
            {
                lResult = mPageFunc.Invoke(lResult.NextToken, mPageSize);
                yield return lResult.Items;
            } while (lResult.IsMore);
        }
    }
}
