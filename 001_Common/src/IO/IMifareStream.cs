/*
 * COM-visible contract for a card stream that reads and writes blocks, each addressed by its
 * sector number and its block number within that sector.
 */
namespace Common.IO
{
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
}
