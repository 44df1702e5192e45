using System;
using System.Linq;

namespace Xap.Application
{
    /// <summary>
    /// Switches read from the program's arguments (case ignored): -developer shows the developer
    /// hotlinks, -sqlite uses the local SQLite database instead of SQL Server.
    /// </summary>
    public static class CommandLine
    {
        private static readonly string[] s_Args = Environment.GetCommandLineArgs().Skip(1).Select(p => p.ToLowerInvariant()).ToArray();

        public static bool IsDeveloperMode
        {
            get { return s_Args.Contains("-developer"); }
        }

        public static DatabaseType DatabaseAdapter
        {
            get { return s_Args.Contains("-sqlite") ? DatabaseType.SQLITE : DatabaseType.SQL_SERVER; }
        }
    }
}
