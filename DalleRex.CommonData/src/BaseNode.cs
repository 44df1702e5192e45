using System;
using System.Reflection;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A node of the site tree (groups, sub-groups, logged-data and event files). Nodes are built
    /// through Create, which calls the node type's protected (string, BaseNode) constructor.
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

        protected BaseNode(NodeType type, string name, BaseNode parent)
        {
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
