namespace Common.IO
{
    /// <summary>
    /// COM-visible view of one file of a card application.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("C50D253E-A463-41CC-8BB4-08DA67C66706")]
    public interface IDesfireFID
    {
        byte[] Data { get; set; }
        int No { get; set; }
        int Size { get; set; }
    }
}
