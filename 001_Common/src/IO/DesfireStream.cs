/*
 * Presents a DESFire card model as a Stream whose Read and Write address whole files by
 * application number and file number instead of byte offsets. SetSmartCardType must run first,
 * because it creates the card model that every other member reads; before that call they throw
 * NullReferenceException. Writes mark the owning application as Modified, and
 * GetAvailableDesfireAIDs filters on that flag. WritePermission and GetPermission set and list the
 * permission flag of each application by index. CanSeek is false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Common.IO
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5569937F-DE24-40B6-A03D-E92B83D7FF7D")]
    public class DesfireStream : Stream, IDesfireStream, ICardStream
    {
        DesfireSmartCard m_DesfireSmartCard;
        DesfireCardType m_CardType;

        public DesfireStream ()
        {
        }

        /// <summary>
        /// Each card type gets a DesfireEV1SmartCard model; pDesfireCardType is stored only so
        /// GetSmartCardType can return it.
        /// </summary>
        public void SetSmartCardType (DesfireCardType pDesfireCardType)
        {
            m_DesfireSmartCard = new DesfireEV1SmartCard();
            m_CardType = pDesfireCardType;
        }

        public DesfireCardType GetSmartCardType ()
        {
            return m_CardType;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            throw new NotImplementedException();                     
        }

        /// <summary>
        /// Counts the application entries on the card, not bytes.
        /// </summary>
        public override long Length
        {
            get { return m_DesfireSmartCard.DesfireAIDs.Length; }
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The Stream offset and count parameters carry the application number and file number
        /// here. The file's whole Data is copied to the start of pData, which must be at least that
        /// long or Array.Copy throws. The copied length is returned, so a 32-byte file gives 32.
        /// </summary>
        public override int Read(byte[] pData, int pApplicationNo, int pFileNo)
        {
            Array.Copy(m_DesfireSmartCard.DesfireAIDs[pApplicationNo].DesfireFIDs[pFileNo].Data, 
                       pData, 
                       m_DesfireSmartCard.DesfireAIDs[pApplicationNo].DesfireFIDs[pFileNo].Data.Length);

            return m_DesfireSmartCard.DesfireAIDs[pApplicationNo].DesfireFIDs[pFileNo].Data.Length;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces the file's Data with pData and flags the application as Modified;
        /// WriteDesfireFile does the same with named parameters.
        /// </summary>
        public override void Write(byte[] pData, int pApplicationNo, int pFileNo)
        {
            m_DesfireSmartCard.DesfireAIDs[pApplicationNo].DesfireFIDs[pFileNo].Data = pData;
            m_DesfireSmartCard.DesfireAIDs[pApplicationNo].Modified = true;
        }

        /// <summary>
        /// Returns only the applications flagged Modified by a write, in index order; if none were
        /// modified, the array is empty.
        /// </summary>
        public IDesfireAID[] GetAvailableDesfireAIDs ()
        {
            List<IDesfireAID> lAIDs = new List<IDesfireAID>();

            for (int i = 0; i < m_DesfireSmartCard.DesfireAIDs.Length; i++)
            {
                if (m_DesfireSmartCard.DesfireAIDs[i].Modified)
                {
                    lAIDs.Add(m_DesfireSmartCard.DesfireAIDs[i]);
                }
            }

            return lAIDs.ToArray();
        }

        public void WriteDesfireFile(byte[] pData, int pDesfireAppNo, int pDesfireFileNo)
        {
            m_DesfireSmartCard.DesfireAIDs[pDesfireAppNo].DesfireFIDs[pDesfireFileNo].Data = pData;
            m_DesfireSmartCard.DesfireAIDs[pDesfireAppNo].Modified = true;
        }

        public IDesfireFID ReadDesfireFile(int pDesfireAppNo, int pDesfireFileNo)
        {
            return m_DesfireSmartCard.DesfireAIDs[pDesfireAppNo].DesfireFIDs[pDesfireFileNo];
        }

        public IDesfireAID ReadDesfireApplication(int pDesfireAppNo)
        {
            return m_DesfireSmartCard.DesfireAIDs[pDesfireAppNo];
        }

        /// <summary>
        /// Negative entries are skipped, so {2, -1, 0} sets applications 2 and 0 to pWrite. An
        /// index past the end throws.
        /// </summary>
        public void WritePermission(int[] pDesfireAIDs, bool pWrite)
        {
            for (int i = 0; i < pDesfireAIDs.Length; i++)
            {
                if (pDesfireAIDs[i] >= 0)
                {
                    m_DesfireSmartCard.DesfireAIDs[pDesfireAIDs[i]].Permission = pWrite;
                }
            }
        }

        /// <summary>
        /// Lists, in ascending order, the indices of applications whose Permission is true; this is
        /// the reading side of WritePermission.
        /// </summary>
        public int[] GetPermission ()
        {
            List<int> lAIDs = new List<int>();
            for (int i = 0; i < m_DesfireSmartCard.DesfireAIDs.Length; i++)
            {
                if (m_DesfireSmartCard.DesfireAIDs[i].Permission)
                {
                    lAIDs.Add(i);
                }
            }
            return lAIDs.ToArray();            
        }

        public int GetFileSize(int pDesfireAppNo)
        {
            return m_DesfireSmartCard.DesfireAIDs[pDesfireAppNo].FileSize;
        }

        /// <summary>
        /// Reads No from file 0 of the application, so the application needs at least one file.
        /// </summary>
        public int GetFileID (int pDesfireAppNo)
        {
            return ReadDesfireFile(pDesfireAppNo, 0).No;
        }

        public void SetBioscryptApplications(int appId, int fileId, int fileSize)
        {
            // SetSmartCardType always installs an EV1 model, so this cast succeeds once the type
            // has been set.
            var desfireEv1SmartCard = m_DesfireSmartCard as Common.IO.DesfireEV1SmartCard;
            desfireEv1SmartCard.SetBioscryptLayout(appId, fileId, fileSize);
        }

    }
}
