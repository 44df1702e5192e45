/*
 * Declares the storage operations the program's data code calls on a database, whatever its kind:
 * finding, saving, updating and deleting sites, logging functions and data views, saving alarms,
 * reading a logging function's readings (all of them or between two dates) and its earliest and
 * latest dates, and reading the database's version. Disposing an adapter ends its use.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    /// <summary>
    /// A store of sites, logging functions, readings, alarms and data views; the adapters in
    /// XapDatabase implement it.
    /// </summary>
    public interface IDBAdapter : IDisposable
    {
        List<Site> GetSites();
        Site GetSiteFromID(long siteId);
        Site GetSiteByPhoneNumber(string phonenr);
        bool SaveItem(Site newItem, bool cascade = false);
        bool UpdateItem(Site updateItem);
        bool DeleteItem(Site deletedItem);

        List<LoggingFunction> GetLoggingFunctions(long siteId);
        bool GetLoggingFunctions(Site parentSite);
        LoggingFunction GetLoggingFunction(long logFuncId);
        bool SaveItem(LoggingFunction newItem, bool cascade = false);
        bool DeleteItem(LoggingFunction deletedItem);

        DateRange GetMinAndMaxDates(long loggingFnID);
        List<Data> GetDataList(long loggingFnID);
        List<Data> GetDataList(long loggingFnID, DateTime startDate, DateTime endDate);

        bool SaveItem(Alarm newItem);

        List<DView> GetDataViews();
        bool SaveItem(DView newItem);
        bool DeleteItem(DView deletedItem);

        Version GetDatabaseVersion();
    }
}
