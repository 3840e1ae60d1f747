namespace Common.IO
{
    /// <summary>
    /// Per-sector or per-application write permissions of a card stream.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("7A87C626-AAB4-4A23-8618-837DD60F81E4")]
    public interface ICardStream
    {
        void WritePermission(int[] pNumbers, bool pWrite);
        int[] GetPermission();
    }
}
