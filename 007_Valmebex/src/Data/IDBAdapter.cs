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
        Site GetSite(int serial);
        Site GetSite(string name);
        Site GetSiteByPhoneNumber(string phonenr);
        bool SaveItem(Site newItem, bool cascade = false);
        int SaveMany(IEnumerable<Site> listItems, bool cascade = false);
        bool UpdateItem(Site updateItem);
        int UpdateMany(IEnumerable<Site> listItems);
        bool DeleteItem(Site deletedItem);
        bool DeleteByIdSite(long siteId);
        int DeleteMany(IEnumerable<Site> listItems);

        List<LoggingFunction> GetLoggingFunctions(long siteId);
        bool GetLoggingFunctions(Site parentSite);
        LoggingFunction GetLoggingFunction(long logFuncId);
        bool SaveItem(LoggingFunction newItem, bool cascade = false);
        int SaveMany(IEnumerable<LoggingFunction> listItems, bool cascade = false);
        bool UpdateItem(LoggingFunction updateItem);
        int UpdateMany(IEnumerable<LoggingFunction> listItems);
        bool DeleteItem(LoggingFunction deletedItem);
        bool DeleteByIdLoggingFunction(long loggingFunctionId);
        int DeleteMany(IEnumerable<LoggingFunction> listItems);

        DateRange GetDataDateRange(LoggingFunction loggingFn);
        DateRange GetMinAndMaxDates(long loggingFnID);
        List<Data> GetDataList(long loggingFnID);
        List<Data> GetDataList(long loggingFnID, DateTime startDate, DateTime endDate);
        bool DeleteItem(Data deletedItem);

        List<Alarm> GetAlarms(long siteId);
        bool GetAlarms(Site parentSite);
        Alarm GetAlarm(long alarmId);
        bool SaveItem(Alarm newItem);
        int SaveMany(IEnumerable<Alarm> listItems);
        bool UpdateItem(Alarm updateItem);
        int UpdateMany(IEnumerable<Alarm> listItems);
        bool DeleteByIdAlarm(long alarmId);
        bool DeleteItem(Alarm deletedItem);
        int DeleteMany(IEnumerable<Alarm> listItems);

        List<DView> GetDataViews();
        List<DView> GetDataViews(long logFuncId);
        bool GetDataViews(LoggingFunction parentFunction);
        DView GetDataView(long dataViewId);
        bool SaveItem(DView newItem);
        int SaveMany(IEnumerable<DView> listItems);
        bool UpdateItem(DView updateItem);
        int UpdateMany(IEnumerable<DView> listItems);
        bool DeleteByIdDataView(long dataViewId);
        bool DeleteItem(DView deletedItem);
        int DeleteMany(IEnumerable<DView> listItems);

        Version GetDatabaseVersion();
    }
}
