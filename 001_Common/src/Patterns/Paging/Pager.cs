using System.Collections;
using System.Collections.Generic;

namespace Common.Patterns.Paging
{
    /// <summary>
    /// Implementation of a searchable pager class. Enumerating on this class
    /// may initiate a lengthy operation to produce all the requested pages.
    /// </summary>
    /// <typeparam name="TItem">The page element type</typeparam>
    /// <typeparam name="TToken">The token type used by the page function to continue paging where the
    /// previous page left off.</typeparam>
    public class Pager<TItem, TToken> : AbstractPager<TItem, TToken>, IEnumerable<IEnumerable<TItem>>
    {
        /// <summary>
        /// Constructor that requires all initialization parameters
        /// </summary>
        public Pager(int pPageSize, TToken pInitialToken, PageFunc<TItem, TToken> pPageFunc, CountFunc<TToken> mCountFunc)
            : base(pPageSize, pInitialToken, pPageFunc, mCountFunc)
        {           
        }

        #region IEnumerable<IEnumerable<TItem>> Members

        /// <summary>
        /// Each call asks the base class for the page sequence anew. A page function that hits
        /// storage runs again on every enumeration.
        /// </summary>
        public IEnumerator<IEnumerable<TItem>> GetEnumerator()
        {
            return GetPages().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both walk the same pages.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
