using System;
using System.IO;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A tree node that stands for one file (logged data or events).
    /// </summary>
    public abstract class BaseFileNode : BaseNode
    {
        private FileInfo m_RelatedFile;

        protected BaseFileNode(NodeType type, string name, BaseNode parent)
            : base(type, name, parent)
        {
        }

        public FileInfo RelatedFile
        {
            get { return m_RelatedFile; }
        }

        public static BaseFileNode Create(Type type, string name, BaseNode parent, bool isExpanded, FileInfo relatedfile)
        {
            BaseFileNode ret = (BaseFileNode)BaseNode.Create(type, name, parent, isExpanded);
            ret.m_RelatedFile = relatedfile;
            return ret;
        }
    }
}
