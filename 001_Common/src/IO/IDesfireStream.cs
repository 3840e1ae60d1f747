/*
 * COM-visible contract for a card stream whose data sits in numbered files inside numbered
 * applications; a caller picks the card type first, then reads or writes a file by its application
 * and file number.
 */
namespace Common.IO
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("0B02780D-D60D-4B32-8879-C2DD26CFC41A")]
    public interface IDesfireStream
    {
        void SetSmartCardType(DesfireCardType pDesfireCardType);
        DesfireCardType GetSmartCardType();
        IDesfireAID[] GetAvailableDesfireAIDs();
        /// <summary>
        /// pData goes to file pDesfireFileNo of application pDesfireAppNo.
        /// </summary>
        void WriteDesfireFile(byte[] pData, int pDesfireAppNo, int pDesfireFileNo);
        IDesfireFID ReadDesfireFile(int pDesfireAppNo, int pDesfireFileNo);
        IDesfireAID ReadDesfireApplication(int pDesfireAppNo);
        int GetFileSize(int pDesfireAppNo);
        int GetFileID(int pDesfireAppNo);
        void SetBioscryptApplications(int appId, int fileId, int fileSize);
    }
}
