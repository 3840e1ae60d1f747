namespace Common.IO
{
    /// <summary>
    /// Data holder for one file. Data keeps the array it is given, so later changes to that array
    /// show through.
    /// </summary>
    class DesfireFID : IDesfireFID
    {
        #region IDesfireFID Members

       byte[] m_Data;
	   int    m_No;
	   int    m_Size;

       public byte[] Data
        {
            get
            {
                return m_Data;
            }
            set
            {
                m_Data = value;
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

        public int Size
        {
            get
            {
                return m_Size;
            }
            set
            {
                m_Size = value;
            }
        }

        #endregion
    }
}
