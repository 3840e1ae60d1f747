namespace Common.Patterns.Describable
{
    /// <summary>
    /// A described value at the end of a branch.
    /// </summary>
    public class LeafNode : Node, ILeafNode
    {
        private object mData;

        public LeafNode(string pTopic, object pData)
            : base(pTopic)
        {
            mData = pData;
        }

        public object Data
        {
            get { return mData; }
        }
    }
}
