/*
 * Bundles a site with its logging functions as one argument object, set once by the constructor
 * and read-only from outside.
 */
using System.Collections.Generic;
using Valmebex.Data;

namespace Xap.Application
{
    public class DatabaseUpdateArgs
    {
        public Site Site { get; private set; }

        public IEnumerable<LoggingFunction> LoggingFunctions { get; private set; }

        public DateRange Range { get; private set; }

        public DatabaseUpdateArgs(Site site, IEnumerable<LoggingFunction> loggingFunctions)
        {
            Site = site;
            LoggingFunctions = loggingFunctions;
        }
    }
}
