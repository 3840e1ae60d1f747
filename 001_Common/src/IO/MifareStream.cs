/*
 * Keeps an in-memory model of a Mifare card as sectors of fixed-size blocks and exposes it both as
 * a Stream and through sector and block interfaces. SetSmartCardType must be called first, because
 * every other member except GetSmartCardType reads the card field it creates. Reads copy a block's
 * bytes out. Writes replace a block's array and flag its sector as Modified, and
 * GetAvailableSectors later returns only the flagged sectors. A separate Permission flag per
 * sector is set by WritePermission and listed by GetPermission.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Common.IO
{
  [ComVisible(true), Guid("00D2BDD6-05F6-479a-9C19-E65CA21ED9D1")]
  public class MifareStream : Stream, IMifareStream, ICardStream
  {
    private MifareSmartCard mMifareSmartCard;
    private int[] mSectorPermission;

    public MifareStream()
    {
    }

    public void SetSmartCardType(MifareCardType pMifareCardType)
    {
      // Only the 1K and 4K values create a card; any other value leaves the current card as it
      // was, or null if none was set.
      if (pMifareCardType == MifareCardType.Mifare1KCard)
        mMifareSmartCard = new Mifare1KSmartCard();
      else if (pMifareCardType == MifareCardType.Mifare4KCard)
        mMifareSmartCard = new Mifare4KSmartCard();
    }

    public MifareCardType GetSmartCardType()
    {
      // Defaults to 4K, so this also reports 4K when no card has been created yet.
      MifareCardType lMifareCardType = MifareCardType.Mifare4KCard;
      if (mMifareSmartCard is Mifare1KSmartCard)
      {
        lMifareCardType = MifareCardType.Mifare1KCard;
      }
      return lMifareCardType;
    }

    #region Stream members
    #region unused
    /// <summary>
    /// Not Used
    /// </summary>
    public override bool CanRead
    {
      get { return true; }
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override bool CanSeek
    {
      get { return false; }
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override bool CanWrite
    {
      get { return true; }
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override void Flush()
    {
      throw new System.NotImplementedException();
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override long Length
    {
      // Counts sectors, not bytes: a 4K card reports 40.
      get { return mMifareSmartCard.Sectors.Length; }
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override long Position
    {
      get
      {
        throw new System.NotImplementedException();
      }
      set
      {
        throw new System.NotImplementedException();
      }
    }
    #endregion
    /// <summary>
    /// The second and third parameters are used as sector and block indices, not as offset and
    /// count. The whole block is copied into pData from index 0, so pData must hold at least that
    /// many bytes (16 in the 4K layout); the copied length is returned.
    /// </summary>
    public override int Read(byte[] pData, int pSectorNo, int pBlockNo)
    {
      Array.Copy(mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo].Data, pData, mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo].Data.Length);
      return mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo].Data.Length;
    }
    #region unused
    /// <summary>
    /// Not Used
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new System.NotImplementedException();
    }
    /// <summary>
    /// Not Used
    /// </summary>
    public override void SetLength(long value)
    {
      throw new System.NotImplementedException();
    }
    #endregion
    public override void Write(byte[] pData, int pSectorNo, int pBlockNo)
    {
      // Stores the caller's array reference itself, so later changes to pData show up in the
      // block.
      mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo].Data = pData;
      // Flagging the sector is what makes it appear in GetAvailableSectors.
      mMifareSmartCard.Sectors[pSectorNo].Modified = true;
    }
    #endregion

    #region IMifareStream Members

    /// <summary>
    /// Used to determine what sectors are available.
    /// </summary>
    /// <returns>
    /// An array of the sectors that have been modified
    /// </returns>
    public ISector[] GetAvailableSectors()
    {
      // Keeps sector order and leaves out sectors never written through Write or WriteBlock.
      List<ISector> mSectors = new List<ISector>();
      for (int i = 0; i < mMifareSmartCard.Sectors.Length; i++)
      {
        if (mMifareSmartCard.Sectors[i].Modified)
        {
          mSectors.Add(mMifareSmartCard.Sectors[i]);
        }
      }
      return mSectors.ToArray();
    }

    public void WriteBlock(byte[] pData, int pSectorNo, int pBlockNo)
    {
      // Same effect as Write: the reference is stored and the sector is flagged as modified.
      mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo].Data = pData;
      mMifareSmartCard.Sectors[pSectorNo].Modified = true;
    }

    public IBlock ReadBlock(int pSectorNo, int pBlockNo)
    {
      return mMifareSmartCard.Sectors[pSectorNo].Blocks[pBlockNo];
    }

    public ISector ReadSector(int pSectorNo)
    {
      return mMifareSmartCard.Sectors[pSectorNo];
    }
    #endregion

    #region ICardStream Members
    public void WritePermission(int[] pSectors, bool pWrite)
    {
      for (int i = 0; i < pSectors.Length; i++)
      {
        // Negative sector numbers are skipped, but numbers past the last sector are not checked
        // and make the array access throw.
        if (pSectors[i] >= 0)
        {
          mMifareSmartCard.Sectors[pSectors[i]].Permission = pWrite;
        }
      }
    }

    /// <summary>
    /// Returns the indices of the flagged sectors in ascending order; for example, if only sectors
    /// 3 and 5 were set by WritePermission(new[] { 3, -1, 5 }, true), the result is {3, 5}.
    /// </summary>
    public int[] GetPermission()
    {
      List<int> mSectors = new List<int>();
      for (int i = 0; i < mMifareSmartCard.Sectors.Length; i++)
      {
        if (mMifareSmartCard.Sectors[i].Permission)
        {
          mSectors.Add(i);
        }
      }
      return mSectors.ToArray();
    }
    #endregion
  }

  /// <summary>
  /// Builds the 4K layout: sectors 0 to 31 get 3 blocks each and sectors 32 to 39 get 15 blocks
  /// each, and every block starts as a zeroed 16-byte array, giving 32*3 + 8*15 = 216 blocks.
  /// </summary>
  class Mifare4KSmartCard : MifareSmartCard
  {
    private static int cNoOfSectors = 40;
    private static int cNoOfStandardBlocks = 3;
    private static int cNoOfExtendedBlocks = 15;
    private static int cNoOfStandardSectors = 32;
    private static int cBlockDataSize = 16;

    public Mifare4KSmartCard()
    {
      Sectors = new Sector[cNoOfSectors];

      for (int i = 0; i < cNoOfStandardSectors; i++)
      {
        Sectors[i] = new Sector();
        Sectors[i].No = i;
        Sectors[i].Blocks = new Block[cNoOfStandardBlocks];
        for (int j = 0; j < cNoOfStandardBlocks; j++)
        {
          Sectors[i].Blocks[j] = new Block();
          Sectors[i].Blocks[j].No = j;
          Sectors[i].Blocks[j].Data = new byte[cBlockDataSize];
        }
      }

      // Starts at index 32, where the first loop stopped, so the two loops together fill all 40
      // entries exactly once.
      for (int i = cNoOfStandardSectors; i < cNoOfSectors; i++)
      {
        Sectors[i] = new Sector();
        Sectors[i].No = i;
        Sectors[i].Blocks = new Block[cNoOfExtendedBlocks];
        for (int j = 0; j < cNoOfExtendedBlocks; j++)
        {
          Sectors[i].Blocks[j] = new Block();
          Sectors[i].Blocks[j].No = j;
          Sectors[i].Blocks[j].Data = new byte[cBlockDataSize];
        }
      }
    }

  }
}
