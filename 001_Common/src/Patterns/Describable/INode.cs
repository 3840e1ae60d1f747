using System.Collections.Generic;

namespace Common.Patterns.Describable
{
    /// <summary>
    /// A node of a description tree.
    /// </summary>
    public interface INode
    {
        string Topic { get; }
    }

    public interface IRootNode : INode
    {
        List<INode> Branches { get; set; }
    }

    public interface ILeafNode : INode
    {
        object Data { get; }
    }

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
