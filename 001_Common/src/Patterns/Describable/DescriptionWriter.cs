using System.Collections.Generic;
using System.Text;

namespace Common.Patterns.Describable
{
    /// <summary>
    /// Basic node of a tree describer.
    /// </summary>
    public abstract class Node : INode
    {
        private string mTopic;

        protected Node(string pTopic)
        {
            mTopic = pTopic;
        }

        /// <summary>
        /// Describes the topic at this node level. This is usually the textual
        /// information supplied by the caller and used to identify the kind of information that is present
        /// in this section of the tree.
        /// </summary>
        public string Topic
        {
            get
            {
                return mTopic;
            }
        }
    }

    /// <summary>
    /// This is the root node type of our tree. It is used to track
    /// the branches that are from this level.
    /// </summary>
    public class RootNode : Node, IRootNode
    {
        private List<INode> mBranches = new List<INode>();

        public RootNode(string pTopic, List<INode> pBranches)
            : base(pTopic)
        {
            // Keeps the caller's list by reference, so later writes add to that same list.
            mBranches = pBranches;
        }

        public RootNode(string pTopic)
            : this(pTopic, new List<INode>())
        {
        }

        /// <summary>
        /// The branches that are children of this node level. This is the payload of the tree node.
        /// </summary>
        public List<INode> Branches
        {
            get { return this.mBranches; }
            set { this.mBranches = value; }
        }
    }

    /// <summary>
    /// This kind of description writer handles immutable types.
    /// 
    /// At the present time it handles anything that happens to be generic and
    /// has associated operator overloading or operations that return a string, such
    /// as all primitive types.
    /// 
    /// This class also handles delegation to describable objects.
    /// </summary>
    public class DescriptionWriter : RootNode, IDescriptionWriter<IDescribable>, IDescriptionWriter<object>
    {
        public DescriptionWriter(string pTopic)
            : base(pTopic)
        {
        }

        public void Write<T>(string pTopic, T pValue)
        {
            // Used when this writer implements IDescriptionWriter<T> for T itself, which is
            // IDescribable or object.
            IDescriptionWriter<T> aSelfWriter = this as IDescriptionWriter<T>;
            if (aSelfWriter != null)
            {
                aSelfWriter.Write(pTopic, pValue);
            }
            else
            {
                IDescribable aDescribableValue = pValue as IDescribable;
                if (aDescribableValue != null)
                {
                    // The non-generic overload wins over Write<T> here, so this does not recurse.
                    Write(pTopic, aDescribableValue);
                }
                else
                {
                    // Example: Write("n", 5) has T = int. That is neither IDescribable nor object,
                    // so 5 is boxed and stored as a leaf.
                    Write(pTopic, (object) pValue);
                }
            }
        }

        public virtual void Write(string pTopic, object pValue)
        {
            Branches.Add(new LeafNode(pTopic, pValue));
        }

        /// <summary>
        /// Subclasses override this so that nested descriptions use their own writer type.
        /// </summary>
        protected virtual DescriptionWriter CreateSubWriter(string pTopic)
        {
            return new DescriptionWriter(pTopic);
        }

        public virtual void Write(string pTopic, IDescribable pValue)
        {
            DescriptionWriter aSubWriter = CreateSubWriter(pTopic);
            // The sub-writer is filled before it is added, so a Describe that throws adds nothing.
            pValue.Describe(aSubWriter);
            Branches.Add(aSubWriter);
        }


        protected void ToString(int pIndent, StringBuilder pBuilder)
        {
            // Each level indents two more spaces. Example: root tags at 0, its children at 2,
            // grandchildren at 4.
            int cDefaultIndentStepSize = 2;
            string aPadding = string.Empty.PadLeft(pIndent);

            pBuilder.AppendFormat("{0}<{1}>", aPadding, Topic);
            pBuilder.AppendLine();

            int aIndent = pIndent + cDefaultIndentStepSize;
            foreach (INode aBranch in Branches)
            {
                // Only DescriptionWriter branches are expanded. Any other node prints as one
                // element line.
                if(aBranch is DescriptionWriter)
                {
                    (aBranch as DescriptionWriter).ToString(aIndent, pBuilder);
                }
                else
                {
                    string pData = string.Empty;
                    ILeafNode aLeafNode = aBranch as ILeafNode;
                    if(aLeafNode != null)
                    {
                        // A leaf with null Data prints as an empty element.
                        if(aLeafNode.Data != null)
                        {
                            pData = aLeafNode.Data.ToString();
                        }
                    }
                    else
                    {
                        // Nodes that are not leaves print their own ToString() as the element
                        // text.
                        pData = aBranch.ToString();
                    }
                    
                    pBuilder.AppendFormat("{0}<{1}>{2}</{1}>",
                        string.Empty.PadLeft(aIndent),
                        aBranch.Topic,
                        pData);
                    pBuilder.AppendLine();
                }
            }

            pBuilder.AppendFormat("{0}</{1}>", aPadding, Topic);
            pBuilder.AppendLine();
        }

        public override string ToString()
        {
            StringBuilder aBuilder = new StringBuilder();
            ToString(0, aBuilder);

            return aBuilder.ToString();
        }
    }
}
