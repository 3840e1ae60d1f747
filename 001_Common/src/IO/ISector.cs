namespace Common.IO
{
    /// <summary>
    /// A numbered sector of blocks. MifareStream sets Modified on writes and Permission through
    /// WritePermission.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("7135A1E8-FBFA-4672-8D38-C3D9F9CEF68D")]
    public interface ISector
    {
        int No { get; set; }
        IBlock[] Blocks { get; set; }
        bool Modified { get; set; }
        bool Permission { get; set; }
    }
}
