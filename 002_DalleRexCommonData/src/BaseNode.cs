using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A node of the site tree (groups, sub-groups, logged-data and event files). Nodes are built
    /// through Create, which calls the node type's protected (string, BaseNode) constructor; a new
    /// node hangs itself under its parent.
    /// </summary>
    public abstract class BaseNode
    {
        public enum NodeType
        {
            Group,
            SubGroup,
            LoggedData,
            EventData
        }

        private readonly NodeType m_eNodeType;
        private readonly string m_strName;
        private readonly BaseNode m_objParent;
        private readonly List<BaseNode> m_Children = new List<BaseNode>();

        protected BaseNode(NodeType type, string name, BaseNode parent)
        {
            m_eNodeType = type;
            m_strName = name;
            m_objParent = parent;
            if (parent != null)
                parent.m_Children.Add(this);
        }

        public NodeType Kind
        {
            get { return m_eNodeType; }
        }

        public string Name
        {
            get { return m_strName; }
        }

        public BaseNode Parent
        {
            get { return m_objParent; }
        }

        public IList<BaseNode> Children
        {
            get { return m_Children.AsReadOnly(); }
        }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Builds a node of the given type (a BaseNode subclass with a (string, BaseNode)
        /// constructor, public or not).
        /// </summary>
        public static BaseNode Create(Type type, string name, BaseNode parent, bool isExpanded)
        {
            BaseNode ret = (BaseNode)Activator.CreateInstance(type,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { name, parent }, null);
            ret.IsExpanded = isExpanded;
            return ret;
        }
    }
}
