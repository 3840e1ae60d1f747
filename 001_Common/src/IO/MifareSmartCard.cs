/*
 * Holds a card's sectors as an array. The 1K subclass fills it at construction with 16 sectors,
 * each numbered by its index and given 3 numbered blocks whose data arrays are 16 zeroed bytes.
 */
namespace Common.IO
{
    internal class MifareSmartCard
    {
        private ISector[] mSectors;

        public ISector[] Sectors
        {
            get { return mSectors;  }
            set { mSectors = value; }
        }
    }

    internal class Mifare1KSmartCard : MifareSmartCard
    {
        static int cNoOfSectors = 16;

        static int cNoOfBlocks = 3;

        static int cBlockDataSize = 16;

        public Mifare1KSmartCard()
        {
            // A Sector[] is stored in an ISector[] through array covariance, so putting any other
            // ISector implementation into this array throws ArrayTypeMismatchException.
            Sectors = new Sector[cNoOfSectors];
            for (int i = 0; i < cNoOfSectors; i++)
            {
                Sectors[i] = new Sector();
                Sectors[i].No = i;

                Sectors[i].Blocks = new Block[cNoOfBlocks];
                for (int j = 0; j < cNoOfBlocks; j++)
                {
                    Sectors[i].Blocks[j] = new Block();
                    Sectors[i].Blocks[j].No = j;
                    Sectors[i].Blocks[j].Data = new byte[cBlockDataSize];
                }
            }

        }
    }      
    
}
