using Xap.Application.Extensions;

using Xap.Foundation.Commands;

using OxyPlot;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// Placeholder is 0, so a node whose type is never set is treated as a placeholder.
    /// </summary>
    public enum DataNodeType
    {
        /// <summary>
        /// Replaces the children of a data node until that data node is updated with the correct children.
        /// </summary>
        Placeholder,
        /// <summary>
        /// Represents a directory on the disk filesystem.
        /// </summary>
        Site,
        /// <summary>
        /// Represents one or more data blocks containing the data from a single logging function.
        /// </summary>
        LoggingFunction,
        /// <summary>
        /// Represents a data block downloaded from a logger or loaded from disk.
        /// </summary>
        DataBlock
    }
}
