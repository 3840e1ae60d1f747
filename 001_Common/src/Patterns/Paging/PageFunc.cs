namespace Common.Patterns.Paging
{
    /// <summary>
    /// Returns the page of at most pPageSize items that pToken points at, with the token of the next one.
    /// </summary>
    public delegate PageResult<TItem, TToken> PageFunc<TItem, TToken>(TToken pToken, int pPageSize);

    /// <summary>
    /// Returns how many items there are from pToken on.
    /// </summary>
    public delegate int CountFunc<TToken>(TToken pToken);
}
