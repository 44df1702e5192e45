/*
 * Sub-group node in a tree. The protected constructor fixes the type to SubGroup, so instances
 * come from Create through BaseNode.Create, which takes no related file.
 */
namespace DalleRex.CommonData
{
    public class SubGroupNode : BaseNode
    {
        #region constructor
        protected SubGroupNode(string name, BaseNode parent)
            : base(BaseNode.NodeType.SubGroup, name, parent)
        {
        }

        #endregion

        public static SubGroupNode Create(string name, BaseNode parent, bool isExpanded)
        {
            return (SubGroupNode)BaseNode.Create(typeof(SubGroupNode), name, parent, isExpanded);
        }
    }
}
