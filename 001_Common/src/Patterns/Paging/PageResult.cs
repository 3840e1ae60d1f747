/*
 * Holds one page of query results, together with a flag telling whether more items exist and a
 * token for requesting the next page.
 */
using System;
using System.Collections.Generic;

namespace Common.Patterns.Paging
{
  /// <typeparam name="TItem"></typeparam>
  /// <typeparam name="TToken"></typeparam>
  public sealed class PageResult<TItem, TToken>
  {
    /// <param name="pItems"></param>
    /// <param name="pIsMore"></param>
    /// <param name="pNextToken"></param>
    /// <exception cref="ArgumentOutOfRangeException">When <paramref name="pItems"/> is null.</exception>
    public PageResult(IEnumerable<TItem> pItems, bool pIsMore, TToken pNextToken)
    {
      // A null sequence is rejected with ArgumentOutOfRangeException, while an empty one is
      // accepted. Items is stored without being enumerated, so a lazy sequence runs only when the
      // caller reads it.
      if (pItems == null)
      {
        throw new ArgumentOutOfRangeException("pItems");
      }

      Items = pItems;
      IsMore = pIsMore;
      NextToken = pNextToken;
    }

    public IEnumerable<TItem> Items
    {
      get;
      protected set;
    }

    public bool IsMore
    {
      get;
      protected set;
    }

    public TToken NextToken
    {
      get;
      protected set;
    }
  }
}
