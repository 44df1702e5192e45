namespace DalleRex.CommonData
{
    /// <summary>
    /// The group node type is used to represent a collection / tree of related pdapwxmls
    /// </summary>
    public class GroupNode : BaseNode
    {
        #region constructor
        /// <summary>
        /// Protected so that callers must build groups through Create, which goes through the
        /// BaseNode factory.
        /// </summary>
        protected GroupNode(string name, BaseNode parent)
            : base(BaseNode.NodeType.Group, name, parent)
        {
        }

        #endregion

        /// <summary>
        /// The factory method for creating a group node
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <param name="isExpanded"></param>
        /// <returns></returns>
        public static GroupNode Create(string name, BaseNode parent, bool isExpanded)
        {
            // The factory builds the instance by type, so the cast holds only if BaseNode.Create
            // returns a GroupNode.
            return (GroupNode)BaseNode.Create(typeof(GroupNode), name, parent, isExpanded);
        }

    }
}
