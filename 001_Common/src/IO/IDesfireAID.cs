/*
 * COM-visible contract for one card application: its file array, permission and modified flags,
 * number and file size, all readable and writable.
 */
namespace Common.IO
{
    [System.Runtime.InteropServices.ComVisible(true)]    
    [System.Runtime.InteropServices.Guid("5569937F-DE24-40B6-A03D-E92B83D7FF79")]
    public interface IDesfireAID
    {
        IDesfireFID[] DesfireFIDs
        {
            get;
            set;
        }

        bool Permission
        {
            get;
            set;
        }

        /// <summary>
        /// DesfireStream sets this on writes, and GetAvailableDesfireAIDs filters on it.
        /// </summary>
        bool Modified
        {
            get;
            set;
        }

        int No
        {
            get;
            set;
        }

        int FileSize
        {
            get;
            set;
        }
    }
}
