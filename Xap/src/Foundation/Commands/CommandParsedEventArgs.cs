using System;

namespace Xap.Foundation.Commands
{
    /// <summary>
    /// Event arguments for the XapCommandparsedHandler delegate
    /// </summary>
    /// <seealso cref="Xap.Foundation.Commands.XapCommand.CommandParsedEventHandler"/>
    public class CommandParsedEventArgs : EventArgs
    {
        /// <summary>
        /// Generic constructor for a CommandParsedEventArgs.
        /// <seealso cref="Xap.Foundation.Commands.XapCommand.CommandParsedEventHandler"/>
        /// </summary>
        public CommandParsedEventArgs()
        {
        }
    }
}
