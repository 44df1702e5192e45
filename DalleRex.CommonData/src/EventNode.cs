/*
 * Event-data node in a file tree. The protected constructor fixes the type to EventData, so
 * callers build instances through Create, which hands off to BaseFileNode.Create.
 */
using System.IO;

namespace DalleRex.CommonData
{
    public class EventNode : BaseFileNode
    {
        #region constructor
        protected EventNode(string name, BaseNode parent):base(BaseNode.NodeType.EventData, name,parent)
        {
        }

        #endregion

        public static EventNode Create(string name, BaseNode parent, bool isExpanded, FileInfo relatedfile)
        {
            return (EventNode)BaseFileNode.Create(typeof(EventNode), name, parent, isExpanded, relatedfile);
        }
    }
}
