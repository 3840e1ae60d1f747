/*
 * Internal mutable record for one card application: its files, a permission flag, a modified flag,
 * a number and a file size, each a plain get/set over a field.
 */
namespace Common.IO
{
    class DesfireAID : IDesfireAID
    {
        #region IDesfireAID Members

        IDesfireFID[] m_DesfireFIDs;
        /// <summary>
        /// Set by DesfireStream.WritePermission and listed by DesfireStream.GetPermission.
        /// </summary>
        bool          m_Permission;
        /// <summary>
        /// Set to true by DesfireStream writes; GetAvailableDesfireAIDs returns only entries where
        /// it is true.
        /// </summary>
        bool          m_Modified;
	    int           m_No;
        /// <summary>
        /// Returned by DesfireStream.GetFileSize for this application.
        /// </summary>
        int           m_FileSize;

        public IDesfireFID[] DesfireFIDs
        {
            get
            {
                return m_DesfireFIDs;
            }
            set
            {
                m_DesfireFIDs = value;
            }
        }

        public bool Permission
        {
            get
            {
                return m_Permission;
            }
            set
            {
                m_Permission = value;
            }
        }

        public bool Modified
        {
            get
            {
                return m_Modified;
            }
            set
            {
                m_Modified = value;
            }
        }

        public int No
        {
            get
            {
                return m_No;
            }
            set
            {
                m_No = value;
            }
        }

        public int FileSize
        {
            get
            {
                return m_FileSize;
            }
            set
            {
                m_FileSize = value;
            }
        }

        #endregion
    }
}
