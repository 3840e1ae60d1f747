using System;
using System.Collections.Generic;

namespace Common.Patterns.Paging
{
    /// <summary>
    /// Incrementally loads items, combined by multiple results, into a single enumerator
    /// </summary>
    public class PagingEnumerator<TItem, TToken> : IEnumerator<TItem>
    {
        #region Members
        bool mDisposed;
        private TToken mInitialToken = default(TToken);
        private PageFunc<TItem, TToken> mPageDel;
        private int mBatchSize;
        private PageResult<TItem, TToken> mPageResult;
        private IEnumerator<TItem> mEnumerator;
        #endregion

        #region Constructor
        /// <summary>
        /// pPageDel is called with a token and the batch size and must return a page; the first
        /// call uses pIntialToken, later calls use the previous page's NextToken.
        /// </summary>
        public PagingEnumerator(PageFunc<TItem, TToken> pPageDel, int pBatchSize, TToken pIntialToken)
        {
            mPageDel = pPageDel;
            mBatchSize = pBatchSize;
            mInitialToken = pIntialToken;
        }


        public PagingEnumerator(PageFunc<TItem, TToken> pPageDel, int pBatchSize)
            : this(pPageDel, pBatchSize, default(TToken))
        {

        }
        #endregion

        #region IEnumerator Implementation
        public TItem Current
        {
            get
            {
                if (mDisposed)
                {
                    throw new ObjectDisposedException(GetType().AssemblyQualifiedName);
                }

                // Reset sets both back to null, so Current throws again until the next MoveNext.
                if ((mPageResult == null) || (mEnumerator == null))
                {
                    throw new InvalidOperationException("MoveNext has not been called");
                }

                return mEnumerator.Current;
            }
        }

        protected virtual void Dispose(bool pDisposing)
        {
            if (!mDisposed)
            {
                if (pDisposing)
                {
                    if (mEnumerator != null)
                    { mEnumerator.Dispose(); }
                    // The flag is only set on the disposing path; a call with false leaves the
                    // object usable.
                    mDisposed = true;
                }
            }
        }


        #endregion 

        #region IEnumerator Non-Generic Implementation
        /// <summary>
        /// IEnumerator.Current property enables iteration over a sequence of elements in a collection of specified type.
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }
        /// <summary>
        /// Advances the enumerator to the next element of the collection. 
        /// This will transparently read from multiple batches. The downstream client will therefore
        /// not realize the pagination nature of the data.
        /// </summary>
        /// <returns>The method also returns true if a subsequent page 
        /// contains more results beyond the enumerators current element.
        /// The method returns true if additional results were found in the subsequent page
        /// </returns>
        public bool MoveNext()
        {

            //Execute the first query to get the items.
            //We can only do all this within the MoveNext, since that is the 
            //only way for us to know for sure that the enumerator is actually being accessed, 
            //and has not be marshalled outside the service layer.
            if (mDisposed)
            {
                throw new ObjectDisposedException(GetType().AssemblyQualifiedName);
            }

            // The first page is only fetched on the first MoveNext, so constructing the enumerator
            // runs no query.
            if (mPageResult == null)
            {
                //first time only.
                mPageResult = mPageDel(mInitialToken, mBatchSize);
                // Only later pages are checked for null; a null first page fails here with a
                // NullReferenceException.
                mEnumerator = mPageResult.Items.GetEnumerator();
            }

            bool lResult = mEnumerator.MoveNext();

            // Empty pages that still report IsMore are skipped, so a run of empty pages costs one
            // delegate call each before an item or the end is reached.
            while (!(lResult) && (mPageResult.IsMore))
            {
                //Nest result has outstanding pages. Let's go after them.
                PageResult<TItem, TToken> lNextResult = mPageDel(mPageResult.NextToken, mBatchSize);
                if (lNextResult == null)
                {
                    throw new InvalidOperationException(string.Format("The Paging Delegate {0}::{1} must not return null", mPageDel.Method.DeclaringType.AssemblyQualifiedName, mPageDel.Method.Name));
                }
                mEnumerator.Dispose();
                mPageResult = lNextResult;
                mEnumerator = mPageResult.Items.GetEnumerator();
                lResult = mEnumerator.MoveNext();
            }
            return lResult;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the 
        /// first element in the sequence.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This object has been disposed or finalized.</exception>
        public void Reset()
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException(GetType().AssemblyQualifiedName);
            }

            if (mEnumerator != null)
            {
                mEnumerator.Dispose();
                mEnumerator = null;
            }

            // Clearing the page makes the next MoveNext fetch again from the initial token.
            mPageResult = null;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
