using System.Linq;
using System.Linq.Expressions;
using System;
using Valmebex.Data;


namespace Valmebex.Data
{
    public static class DBExtensions
    {
        /// <summary>
        /// Attempts to retrieve a LoggingFunction within a Site object hierarchy using Channel as parameter to search only for logging function at the specified site.
        /// </summary>
        /// <param name="parentSite">Site object to search within</param>
        /// <param name="channelIndex">Channel</param>
        /// <param name="dataType">Datatype</param>
        /// <param name="readingType">Readings type</param>
        /// <returns>LoggingFunction</returns>
        public static LoggingFunction FindLoggingFunction(this IDBAdapter adapter, Site parentSite, string channelIndex, DataTypeEnum dataType, ReadingsTypeEnum readingType)
        {
            // The channel comparison ignores case; the data type and readings type must match
            // exactly. Returns null when nothing matches, and throws if parentSite or channelIndex
            // is null.
            LoggingFunction result = adapter.GetLoggingFunctions(parentSite.ID).FirstOrDefault(p => (p.DataTypeIndex == dataType && p.ReadingsType == readingType && p.ChannelIndex.ToLower() == channelIndex.ToLower()));
            return result;
        }
    }
}
