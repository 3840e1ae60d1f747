/*
 * Models a card as an array of application entries, each holding its own file entries and data
 * buffers. The derived class fills a default layout in its constructor. It can also replace that
 * layout wholesale with a single-application layout whose numbers and size come from the caller.
 * Both layouts allocate zero-filled byte buffers sized to the file size.
 */
#region Using Directives

using System;

#endregion

namespace Common.IO
{
    internal class DesfireSmartCard
    {
        private IDesfireAID[] m_DesfireAIDs;
        public IDesfireAID[] DesfireAIDs
        {
            get { return m_DesfireAIDs; }
            set { m_DesfireAIDs = value; }
        }
    }

    #region Layouts

    /// <summary>
    /// The default layout is three applications with consecutive numbers starting at
    /// cCaltetoFirstAID, each holding one 1024-byte file numbered 1.
    /// </summary>
    internal class DesfireEV1SmartCard : DesfireSmartCard
    {
        private static int cNoOfDesfireAIDs = 3;
        private static int cNoOfDesfireFIDs = 1;
        private static int cFIDDataSize = 1024;                 //1 KB Files
        private static int cCaltetoFirstAID = 16027377;

        public DesfireEV1SmartCard()
        {
            // The array is created with the concrete class as element type, so through array
            // covariance storing any other implementation of the interface in it throws
            // ArrayTypeMismatchException.
            this.DesfireAIDs = new DesfireAID[cNoOfDesfireAIDs];

            for (int Index = 0; Index < cNoOfDesfireAIDs; Index++)
            {
                this.DesfireAIDs[Index] = new DesfireAID();
                // Application numbers are cCaltetoFirstAID, cCaltetoFirstAID + 1 and
                // cCaltetoFirstAID + 2.
                this.DesfireAIDs[Index].No = cCaltetoFirstAID + Index;
                this.DesfireAIDs[Index].DesfireFIDs = new DesfireFID[cNoOfDesfireFIDs];
                this.DesfireAIDs[Index].FileSize = cFIDDataSize;

                for (int FIDIndex = 0; FIDIndex < cNoOfDesfireFIDs; FIDIndex++)
                {
                    this.DesfireAIDs[Index].DesfireFIDs[FIDIndex] = new DesfireFID();
                    this.DesfireAIDs[Index].DesfireFIDs[FIDIndex].No = FIDIndex + 1;
                    // The buffer length equals the application's FileSize; the file entry's own
                    // Size property is not set here.
                    this.DesfireAIDs[Index].DesfireFIDs[FIDIndex].Data = new byte[cFIDDataSize];
                }
            }
        }

        /// <summary>
        /// Discards the layout built by the constructor. Afterwards the card has one application
        /// numbered appId, holding one file numbered fileId with a fileSize-byte buffer. Permission
        /// is set to true, which the default layout leaves unset.
        /// </summary>
        public void SetBioscryptLayout(int appId, int fileId, int fileSize)
        {
            //One app and one file
            this.DesfireAIDs = new DesfireAID[1];

            this.DesfireAIDs[0] = new DesfireAID();
            this.DesfireAIDs[0].No = appId;
            this.DesfireAIDs[0].DesfireFIDs = new DesfireFID[1];
            this.DesfireAIDs[0].FileSize = fileSize;
            this.DesfireAIDs[0].Permission = true;

            this.DesfireAIDs[0].DesfireFIDs[0] = new DesfireFID();
            this.DesfireAIDs[0].DesfireFIDs[0].No = fileId;
            this.DesfireAIDs[0].DesfireFIDs[0].Data = new byte[fileSize];
        }
    }

    #endregion

}
