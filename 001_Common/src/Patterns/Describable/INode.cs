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
}
