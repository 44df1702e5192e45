/*
 * Logged-data node in a file tree. The protected constructor fixes the type to LoggedData, so
 * callers use Create, which passes its own type and the related file to BaseFileNode.Create.
 */
using System.IO;

namespace DalleRex.CommonData
{
    public class LoggedDataNode : BaseFileNode
    {
        #region constructor
        protected LoggedDataNode(string name, BaseNode parent)
            : base(BaseNode.NodeType.LoggedData, name, parent)
        {
        }

        #endregion

        public static LoggedDataNode Create(string name, BaseNode parent, bool isExpanded, FileInfo relatedfile)
        {
            return (LoggedDataNode)BaseFileNode.Create(typeof(LoggedDataNode), name, parent, isExpanded, relatedfile);
        }
    }
}
