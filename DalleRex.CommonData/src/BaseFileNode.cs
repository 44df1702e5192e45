using System;
using System.IO;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A tree node that stands for one file (logged data or events).
    /// </summary>
    public abstract class BaseFileNode : BaseNode
    {
        protected BaseFileNode(NodeType type, string name, BaseNode parent)
            : base(type, name, parent)
        {
        }

        public static BaseFileNode Create(Type type, string name, BaseNode parent, bool isExpanded, FileInfo relatedfile)
        {
            return (BaseFileNode)BaseNode.Create(type, name, parent, isExpanded);
        }
    }
}
