namespace Common.Threading
{
    /// <summary>
    /// WM_QUIT is the Win32 message that makes GetMessage return 0 and so ends a message loop.
    /// </summary>
    public class WinMessageId
    {
        // The &H12 in VB6;
        public const int WM_QUIT = 0x12;
    }
}
