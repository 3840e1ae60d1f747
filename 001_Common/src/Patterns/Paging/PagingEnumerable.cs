/*
 * Flattens the pager's pages into one item sequence. Each enumeration restarts from the initial
 * token, and pages are fetched lazily, the next one only once the previous page's items are used
 * up.
 */
using System.Collections;
using System.Collections.Generic;

namespace Common.Patterns.Paging
{
    public class PagingEnumerable<TItem, TToken> : AbstractPager<TItem, TToken>, IEnumerable<TItem>
    {
        public PagingEnumerable(int pPageSize, TToken pInitialState, 
            PageFunc<TItem, TToken> pPageFunc, CountFunc<TToken> pCountFunc)
            : base(pPageSize, pInitialState, pPageFunc, pCountFunc)
        { }


        public virtual IEnumerator<TItem> GetEnumerator()
        {
            foreach (var lPage in GetPages())
            {
                foreach (var lItem in lPage)
                {
                    yield return lItem;
                }
            }
        }

        /// <summary>
        /// The non-generic enumerator forwards to the virtual one, so overrides apply to both.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
