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

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("171264FB-99B7-47B9-A36A-7975C76AE501")]
    public interface IMifareStream
    {
        void SetSmartCardType(MifareCardType pMifareCardType);
        MifareCardType GetSmartCardType();
        ISector[] GetAvailableSectors();
        void WriteBlock(byte[] pData, int pSectorNo, int pBlockNo);
        IBlock ReadBlock(int pSectorNo, int pBlockNo);
        ISector ReadSector(int pSectorNo);
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("0B02780D-D60D-4B32-8879-C2DD26CFC41A")]
    public interface IDesfireStream
    {
        void SetSmartCardType(DesfireCardType pDesfireCardType);
        DesfireCardType GetSmartCardType();
        IDesfireAID[] GetAvailableDesfireAIDs();
        void WriteDesfireFile(byte[] pData, int pDesfireAppNo, int pDesfireFileNo);
        IDesfireFID ReadDesfireFile(int pDesfireAppNo, int pDesfireFileNo);
        IDesfireAID ReadDesfireApplication(int pDesfireAppNo);
        int GetFileSize(int pDesfireAppNo);
        int GetFileID(int pDesfireAppNo);
        void SetBioscryptApplications(int appId, int fileId, int fileSize);
    }
}
