/*
 * Plain holder for one file entry on a card: its number, a size value and a data buffer, with Size
 * stored separately rather than derived from the buffer's length.
 */
#region Using Directives


#endregion

namespace Common.IO
{
    internal class DesfireFID : IDesfireFID
    {
        private byte[] m_Data;
        private int m_No;
        private int m_Size;

        public byte[] Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public int No
        {
            get { return m_No; }
            set { m_No = value; }
        }

        public int Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }
}
