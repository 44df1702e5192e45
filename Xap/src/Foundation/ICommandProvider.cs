/*
 * Supplies commands, either every command or those selected by given arguments.
 */
using System.Collections.Generic;

using Xap.Foundation.Commands;

namespace Xap.Foundation
{
    public interface ICommandProvider
    {
        IEnumerable<XapCommand> GetAllCommands();

        IEnumerable<XapCommand> GetCommands(CommandProviderArgs args);
    }
}
