/*
 * Acts as the program's database adapter on an Entity Framework ObjectContext. It reads and writes
 * sites, the logging functions and alarms under a site, the readings and data views under a
 * logging function, and the stored database version. Public methods cast between the domain types
 * and the entity types, stage changes in the shared context with calls such as AddObject,
 * ApplyCurrentValues or DeleteObject, and commit through CallSaveChanges, which retries once on an
 * optimistic concurrency conflict with client values winning. Cascading saves go from a site to
 * its functions and alarms and from a function to its readings and views. Because one context
 * holds all pending work, a commit made for one entity also writes anything else staged before it.
 */
namespace XapDatabase {
    using System;
    using System.Collections.Generic;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Data.EntityClient;
    using Valmebex.Utilities;
    using Valmebex.Data;
    using System.Linq;

    /// <summary>
    /// Implements IDBAdapter on the generated object context, so the instance that tracks entities
    /// also runs the adapter's queries. Its only state is the change tracker and the object sets
    /// created on demand below.
    /// </summary>
    internal class XapDBEntities : ObjectContext,IDBAdapter
    {
        /// <summary>
        /// Tag passed with every error this class writes to Log.
        /// </summary>
        const string TAG = "DB Adapter";

        // Save the changes and refresh if a concurrency conflict occurs
        // return true if the changes are successfully saved
        bool CallSaveChanges(EntityObject result)
        {
            // SaveChanges commits every change pending in the context, not only result, so a call
            // made for one entity also writes whatever other methods staged before it.
            try {
                this.SaveChanges();
                return true;
            }
            catch (System.Data.OptimisticConcurrencyException) {
                // Synchronize the DB with the Current values
                this.Refresh(RefreshMode.ClientWins, result);
                // After Refresh with ClientWins, the tracked values of result count as modified
                // against the refreshed store values, so this second save overwrites the
                // conflicting row; an exception here is not caught by this method and reaches the
                // caller's own catch.
                this.SaveChanges();
                return true;
            }
            catch (Exception e) {
                // Any other failure is logged and reported as false; the failed save leaves the
                // staged changes pending in the context.
                Log.Error(TAG, e);
            }
            return false;
        }

        #region Site
        public List<Site> GetSites()
        {
            try
            {
                // The set is materialized with ToList before the cast, so the conversion to Site
                // runs in memory, because LINQ to Entities cannot translate it into a store query;
                // a failure gives an empty list rather than null.
                return this.sites.ToList().Select(p => (Site)p).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return new List<Site>();
        }

        public Site GetSiteFromID(long siteId)
        {
            try
            {
                // The matching entity becomes a Site through the implicit conversion the return
                // type needs; a failing query is logged and gives null.
                return this.sites.FirstOrDefault(p => p.id == siteId);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }


        public Site GetSite(int serial)
        {
            try
            {
                // FirstOrDefault takes one match without any ordering if serial numbers repeat.
                return this.sites.FirstOrDefault(p => p.serialnum == serial);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }
        public Site GetSite(string name)
        {
            // Blank or whitespace names return null before any query is sent.
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            try
            {
                // The comparison runs in the store, so case sensitivity follows the database
                // collation.
                return this.sites.FirstOrDefault(p => p.name == name);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }
        public Site GetSiteByPhoneNumber(string phonenr)
        {
            // Blank input returns null at once; otherwise the number is compared exactly as given,
            // with no normalisation here.
            if (string.IsNullOrWhiteSpace(phonenr))
            {
                return null;
            }

            try
            {
                return this.sites.FirstOrDefault(p => p.phonenum == phonenr);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        /// <summary>
        /// A stored ID means update and any other ID means insert; both helpers only stage changes,
        /// and the single CallSaveChanges below commits them. Conflicts raised by the helpers as
        /// ArgumentException end in the catch as false.
        /// </summary>
        public bool SaveItem(Site newItem, bool cascade = false)
        {
            if (newItem == null)
            {
                return false;
            }

            try
            {
                site dbItem;
                // Any runs a store query, so a site that is staged but not yet saved is not found
                // and is treated as new.
                if (this.sites.Any(s=>s.id==newItem.ID))
                {
                    dbItem = UpdateItem(newItem,cascade);
                }
                else
                {
                    dbItem = SaveSite(newItem, cascade);
                }

                bool saved = CallSaveChanges(dbItem);
                // For a site whose ID matched no row, this replaces the caller's ID with the key
                // the entity holds after saving.
                newItem.ID = dbItem.id;
                return saved;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return false;
        }

        /// <summary>
        /// Stages a new site and, with cascade, its functions and alarms, then returns the tracked
        /// entity for the caller to commit.
        /// </summary>
        private site SaveSite(Site newItem, bool cascade)
        {
            // AsEnumerable loads every stored site into memory so HasConflict, which the store
            // cannot run, can compare each one with the new item; the cost grows with the table.
            if (this.sites.AsEnumerable().Any(s => s.HasConflict(newItem)))
            {
                throw new ArgumentException("Site exists in the database");
            }

            var dbItem = (site)newItem;

            this.sites.AddObject(dbItem);
            // OverwriteChanges makes later queries on this set replace tracked values with store
            // values, so entities read after this reflect the database rather than local edits.
            this.sites.MergeOption = MergeOption.OverwriteChanges;

            // Children are staged after the site is added; a new logging function saves itself
            // first (SaveLoggingFunction), which writes the pending site with it.
            if (cascade)
            {
                SaveLoggingFunctions(newItem, cascade);
                SaveAlarms(newItem);
                
            }

            return dbItem;
        }

        /// <summary>
        /// Returns how many sites were saved, since Convert.ToInt32 maps true to 1 and false to 0:
        /// three items with one failure give 2. -1 means a null list or an unexpected exception,
        /// which keeps it apart from zero saved.
        /// </summary>
        public int SaveMany(IEnumerable<Site> listItems, bool cascade = false)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;
                foreach (Site item in listItems)
                {
                    // Each item commits on its own, so earlier items stay saved when a later one
                    // fails.
                    saveCount += Convert.ToInt32(SaveItem(item, cascade));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }


        /// <summary>
        /// Update without cascade: functions and alarms carried by updateItem are ignored and only
        /// the site's own values are written.
        /// </summary>
        public bool UpdateItem(Site updateItem)
        {
            try
            {
                if (updateItem == null)
                {
                    return false;
                }

                var dbItem = UpdateItem(updateItem, false);
                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        private site UpdateItem(Site updateItem, bool cascade)
        {
            // As in SaveSite, all stored sites are loaded so HasConflict can run in memory; a
            // conflict aborts before anything is staged.
            if (sites.AsEnumerable().Any(s => s.HasConflict(updateItem)))
            {
                throw new ArgumentException("Site exists in the database");
            }
            // Children are staged after the conflict check, so a conflicting site leaves none
            // pending in the context.
            if (cascade)
            {
                SaveLoggingFunctions(updateItem, cascade);
                SaveAlarms(updateItem);
            }

            
            // Single loads and tracks the stored entity, and it must run before
            // ApplyCurrentValues, which copies values only onto an entity already tracked with the
            // same key and throws otherwise. An ID with no row makes Single throw
            // InvalidOperationException.
            var dbSite = sites.Single(s => s.id == updateItem.ID);
            
            // ApplyCurrentValues copies the scalar values of the converted item onto dbSite and
            // marks those that differ as modified; relationships are not touched.
            this.sites.ApplyCurrentValues((site)updateItem);
            this.sites.MergeOption = MergeOption.OverwriteChanges;

            return dbSite;
        }

        /// <summary>
        /// Same counting as SaveMany: one per successful update, -1 for a null list or an
        /// unexpected failure.
        /// </summary>
        public int UpdateMany(IEnumerable<Site> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;
                foreach (Site item in listItems)
                {
                    saveCount += Convert.ToInt32(UpdateItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }


        /// <summary>
        /// Deletes by ID only; other values on deletedItem are not compared with the stored row.
        /// </summary>
        public bool DeleteItem(Site deletedItem)
        {
            try
            {
                if (deletedItem == null)
                {
                    return false;
                }

                return DeleteByIdSite(deletedItem.ID);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        public bool DeleteByIdSite(long siteId)
        {
            try
            {
                // An unknown ID leaves dbItem null, DeleteObject then throws, and the catch turns
                // that into false.
                var dbItem = this.sites.FirstOrDefault(p => p.id == siteId);

                this.sites.DeleteObject(dbItem);

                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        /// <summary>
        /// Counts successful deletions; a null item adds 0 because DeleteItem returns false for it.
        /// </summary>
        public int DeleteMany(IEnumerable<Site> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;
                foreach (Site item in listItems)
                {
                    saveCount += Convert.ToInt32(DeleteItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }
        #endregion

        #region Logging Function
        /// <summary>
        /// Loads the site, then its logging functions through lazy loading of the navigation
        /// collection, which the constructors enable. A missing site is raised as ArgumentException
        /// only to reach the catch, so the caller gets an empty list either way.
        /// </summary>
        public List<LoggingFunction> GetLoggingFunctions(long siteId)
        {
            try
            {
                var item = this.sites.FirstOrDefault(l=> l.id == siteId);
                if(item == null)
                {
                    throw new ArgumentException("Site does not exist in the database");
                }
                return item.loggingfunctions.ToList().Select(l => (LoggingFunction)l).ToList();
                     
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return new List<LoggingFunction>();
        }


        /// <summary>
        /// Fills parentSite.SiteLoggingFunctions in place; returns true for any non-null site, even
        /// one not in the database, whose list is then empty.
        /// </summary>
        public bool GetLoggingFunctions(Site parentSite)
        {
            try
            {
                if (parentSite != null)
                {
                    parentSite.SiteLoggingFunctions = GetLoggingFunctions(parentSite.ID);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        /// <summary>
        /// Looks the ID up across all functions whatever their site; the entity is converted to
        /// LoggingFunction on return.
        /// </summary>
        public LoggingFunction GetLoggingFunction(long logFuncId)
        {
            try
            {
                return this.loggingfunctions.FirstOrDefault(l => l.id == logFuncId);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        /// <summary>
        /// Insert or update is chosen by whether the ID is stored, as for sites; the caller's ID
        /// changes only when SaveLoggingFunction runs with cascade.
        /// </summary>
        public bool SaveItem(LoggingFunction newItem, bool cascade = false)
        {
            try
            {
                if (newItem == null)
                {
                    return false;
                }

                loggingfunction dbItem;

                if (this.loggingfunctions.Any(l => l.id == newItem.ID))
                {
                    dbItem = UpdateItem(newItem, cascade);
                }
                else
                {
                    dbItem = SaveLoggingFunction(newItem, cascade);
                }

                // Commits the staged function together with any readings and data views its helper
                // staged.
                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return false;
        }


        /// <summary>
        /// Stages a new logging function after checking it against the other functions of its
        /// parent site, and returns the tracked entity.
        /// </summary>
        private loggingfunction SaveLoggingFunction(LoggingFunction newItem, bool cascade)
        {
            var dbItem = (loggingfunction)newItem;

            // The parent is read from the store; when ParentSiteID matches no saved site, the
            // conflict check is skipped and the function is added as it is.
            var parentSite = this.sites.FirstOrDefault(s => s.id == newItem.ParentSiteID);
            if(parentSite != null)
            {
                // parentSite.loggingfunctions is loaded lazily, and HasConflict compares each
                // sibling with the new entity in memory.
                if(parentSite.loggingfunctions.Any(l=>l.HasConflict(dbItem)))
                    throw new ArgumentException("Logging function exists");
            }


            this.loggingfunctions.AddObject(dbItem);

            this.loggingfunctions.MergeOption = MergeOption.OverwriteChanges;

            if (cascade)
            {
                // The function is saved first so its readings and data views are keyed by its new
                // id; the caller's SaveChanges writes them.
                CallSaveChanges(dbItem);
                newItem.ID = dbItem.id;
                SaveData(newItem);
                SaveDataViews(newItem);
            }

            return dbItem;
        }

        /// <summary>
        /// Same counting as the site overload: 1 per saved function, -1 for a null list or an
        /// unexpected failure.
        /// </summary>
        public int SaveMany(IEnumerable<LoggingFunction> listItems, bool cascade = false)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }
                int saveCount = 0;

                foreach (LoggingFunction item in listItems)
                {
                    saveCount += Convert.ToInt32(SaveItem(item,cascade));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }

        /// <summary>
        /// Walks the site's function list and sends each one to update or insert; exceptions are
        /// not caught here and abort the caller's whole save.
        /// </summary>
        private void SaveLoggingFunctions(Site newItem, bool cascade = false)
        {
            if (newItem == null)
            {
                return;
            }
            if (newItem.SiteLoggingFunctions != null)
            {
                // A new function is saved at once for its id; the rest is staged here and the
                // caller commits it together with the site.
                foreach (LoggingFunction item in newItem.SiteLoggingFunctions)
                {
                    // Any queries the store, so only functions already saved are updated; the rest
                    // go through SaveLoggingFunction.
                    if (this.loggingfunctions.Any(lf=>lf.id == item.ID))
                    {
                        UpdateItem(item, cascade);
                    }
                    else
                    {
                        SaveLoggingFunction(item,cascade);
                    }
                }
            }
        }


        /// <summary>
        /// Update without cascade; readings and data views carried by updateItem are left alone.
        /// </summary>
        public bool UpdateItem(LoggingFunction updateItem)
        {
            try
            {
                if (updateItem == null)
                {
                    return false;
                }

                loggingfunction dbItem = UpdateItem(updateItem, false);
                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        private loggingfunction UpdateItem(LoggingFunction updateItem, bool cascade)
        {

            if (cascade)
            {
                // Readings and data views are staged before the conflict check, so a conflict still
                // leaves them pending in the context.
                SaveData(updateItem);
                SaveDataViews(updateItem);
            }

            // The conflict check covers only siblings under the parent site, loaded lazily, and is
            // skipped when no parent matches.
            var parentSite = this.sites.FirstOrDefault(s => s.id == updateItem.ParentSiteID);
            if(parentSite!=null)
            {
                if(parentSite.loggingfunctions.Any(l=>l.HasConflict(updateItem)))
                    throw new ArgumentException("Logging function exists");
            }
            // Single tracks the stored function so ApplyCurrentValues below has an entity with
            // this key to update; an unknown ID throws InvalidOperationException, which the public
            // caller turns into false.
            var dbLogging = this.loggingfunctions.Single(s => s.id == updateItem.ID);


            this.loggingfunctions.ApplyCurrentValues((loggingfunction)updateItem);
            this.loggingfunctions.MergeOption = MergeOption.OverwriteChanges;

            return dbLogging;
        }

        /// <summary>
        /// Counts updates as the other UpdateMany overloads do.
        /// </summary>
        public int UpdateMany(IEnumerable<LoggingFunction> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (LoggingFunction item in listItems)
                {
                    saveCount += Convert.ToInt32(UpdateItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }


        public bool DeleteItem(LoggingFunction deletedItem)
        {
            try
            {
                if (deletedItem == null)
                {
                    return false;
                }

                return DeleteByIdLoggingFunction(deletedItem.ID);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        /// <summary>
        /// As for sites, an unknown ID makes DeleteObject fail and the result false.
        /// </summary>
        public bool DeleteByIdLoggingFunction(long loggingFunctionId)
        {
            try
            {
                var dbItem = this.loggingfunctions.FirstOrDefault(p => p.id == loggingFunctionId);

                this.loggingfunctions.DeleteObject(dbItem);

                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        public int DeleteMany(IEnumerable<LoggingFunction> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (LoggingFunction item in listItems)
                {
                    saveCount += Convert.ToInt32(DeleteItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }
        #endregion

        #region Data
        /// <summary>
        /// Takes the range from the function's readings, loaded lazily; a null argument is raised
        /// only to be logged and, like a missing function, gives null. Readings stamped 08:00,
        /// 09:30 and 12:00 give the range 08:00 to 12:00.
        /// </summary>
        public DateRange GetDataDateRange(LoggingFunction loggingFn)
        {
            try
            {
                if (loggingFn == null)
                {
                    throw new ArgumentNullException("block");
                }

                var loggingFunc = this.loggingfunctions.FirstOrDefault(p => p.id.Equals(loggingFn.ID));
                if (loggingFunc != null)
                {
                    return new DateRange(loggingFunc.data.Min(p => p.timestamp),
                                         loggingFunc.data.Max(p => p.timestamp));
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        public DateRange GetMinAndMaxDates(long loggingFnID)
        {
            try
            {
                // The filter on loggingfunction_id runs in the store, unlike the lazily loaded
                // collection in GetDataDateRange; the minimum and maximum are then found in memory
                // after conversion to Data.
                var query = this.data.Where(l => l.loggingfunction_id == loggingFnID);
                var data = query.ToList();

                if(data != null)
                {
                    var dataItems = data.Select(d => (Data)d).ToList();
                    // Any failure here, including from Max or Min, is logged and gives null.
                    var maxDate = dataItems.Max(p => p.Timestamp);
                    var minDate = dataItems.Min(p => p.Timestamp);

                    return new DateRange(minDate, maxDate);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when the function does not exist or the read fails, so
        /// callers must check for null; a function without readings gives an empty list.
        /// </summary>
        public List<Data> GetDataList(long loggingFnID)
        {
            try
            {
                var loggingFunction = this.loggingfunctions.FirstOrDefault(l => l.id == loggingFnID);
                if (loggingFunction != null)
                {
                    return loggingFunction.data.ToList().Select(d => (Data)d).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }


        /// <summary>
        /// All readings are loaded and converted before filtering, so the range is applied in
        /// memory, and both ends are inclusive: start 10:00 and end 11:00 keep readings stamped
        /// exactly 10:00 and 11:00.
        /// </summary>
        public List<Data> GetDataList(long loggingFnID, DateTime startDate, DateTime endDate)
        {
            try
            {
                var loggingFunction = this.loggingfunctions.FirstOrDefault(l => l.id == loggingFnID);
                if (loggingFunction != null)
                {
                    return loggingFunction.data.ToList()
                        .Select(d => (Data)d)
                        .Where(d => d.Timestamp >= startDate && d.Timestamp <= endDate)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        /// <summary>
        /// Stages the function's readings, each keyed by its function and timestamp; the function
        /// must already be saved.
        /// </summary>
        private void SaveData(LoggingFunction newItem)
        {
            // A null function or a null DataList stages nothing.
            if (newItem == null || newItem.DataList == null)
            {
                return;
            }
            foreach (Data item in newItem.DataList)
            {
                // Overwrites each reading's ParentID with the function's ID, so every reading in
                // the list belongs to newItem whatever it carried before.
                item.ParentID = newItem.ID;
                // One store query per reading; a reading staged earlier in this loop is not in the
                // store yet, so two readings with the same timestamp in one list are both added.
                var exist = this.data.FirstOrDefault(d => d.timestamp == item.Timestamp && d.loggingfunction_id == newItem.ID);
                if (exist == null)
                {
                    this.data.AddObject((datum)item);
                }
                else if (item.Value != null)
                {
                    // A stored reading takes the new value; a missing one keeps what is stored.
                    this.data.ApplyCurrentValues((datum)item);
                }
            }
            // Set after staging, as in the other save helpers; it governs later queries on the
            // data set.
            this.data.MergeOption = MergeOption.OverwriteChanges;
        }

        public bool DeleteItem(Data deletedItem)
        {
            try
            {
                var logFn = this.loggingfunctions.FirstOrDefault(p => p.id == deletedItem.ParentID);

            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }
        
        #endregion

        #region Alarm
        /// <summary>
        /// Alarms come through lazy loading of the site's navigation collection; a missing site or
        /// a failure gives an empty list.
        /// </summary>
        public List<Alarm> GetAlarms(long siteId)
        {
            try
            {
                var site = this.sites.FirstOrDefault(s => s.id == siteId);
                if (site != null)
                {
                    return site.alarms.ToList().Select(l => (Alarm)l).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return new List<Alarm>();
        }

        /// <summary>
        /// Fills parentSite.AlarmList in place; returns true for any non-null site.
        /// </summary>
        public bool GetAlarms(Site parentSite)
        {
            try
            {
                if (parentSite != null)
                {
                    parentSite.AlarmList = GetAlarms(parentSite.ID);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public Alarm GetAlarm(long alarmId)
        {
            try
            {
                return this.alarms.FirstOrDefault(a => a.id == alarmId);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }


        /// <summary>
        /// A stored alarm goes through the public UpdateItem, which commits by itself; a new one is
        /// staged and committed here. Alarms get no conflict check, and the caller's ID is not
        /// changed to the new key.
        /// </summary>
        public bool SaveItem(Alarm newItem)
        {
            try
            {
                if (newItem == null)
                {
                    return false;
                }

                if (this.alarms.Any(a => a.id == newItem.ID))
                {
                    return UpdateItem(newItem);
                }
                else
                {
                    var dbItem = SaveAlarm(newItem);
                    return CallSaveChanges(dbItem);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }
        /// <summary>
        /// Stages without validation or saving; the returned tracked entity is what the caller
        /// commits.
        /// </summary>
        private alarm SaveAlarm(Alarm newAlarm)
        {
            var dbItem =(alarm)newAlarm;
            this.alarms.AddObject(dbItem);

            this.alarms.MergeOption = MergeOption.OverwriteChanges;

            return dbItem;
        }

        private void SaveAlarms(Site newItem)
        {
            if (newItem == null)
            {
                return;
            }
            if (newItem.AlarmList != null)
            {
                foreach (Alarm item in newItem.AlarmList)
                {
                    // For a stored alarm the public UpdateItem runs, which calls CallSaveChanges
                    // at once and so also commits whatever the enclosing site save has staged so
                    // far; new alarms are only staged.
                    if (this.alarms.Any(lf => lf.id == item.ID))
                    {
                        UpdateItem(item);
                    }
                    else
                    {
                        SaveAlarm(item);
                    }
                }
            }
        }

        /// <summary>
        /// Counts saved alarms as 1 each; -1 for a null list or an unexpected failure.
        /// </summary>
        public int SaveMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (Alarm item in listItems)
                {
                    saveCount += Convert.ToInt32(SaveItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }


        /// <summary>
        /// There is no conflict check here. Single tracks the stored alarm first so
        /// ApplyCurrentValues can copy onto it, and an unknown ID ends as false.
        /// </summary>
        public bool UpdateItem(Alarm updateItem)
        {
            try
            {
                if (updateItem == null)
                {
                    return false;
                }

                var dbAlarm = this.alarms.Single(s => s.id == updateItem.ID);

                this.alarms.ApplyCurrentValues((alarm)updateItem);
                this.alarms.MergeOption = MergeOption.OverwriteChanges;

                return CallSaveChanges(dbAlarm);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public int UpdateMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (Alarm item in listItems)
                {
                    saveCount += Convert.ToInt32(UpdateItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }


        /// <summary>
        /// An unknown ID makes DeleteObject fail, which the catch turns into false.
        /// </summary>
        public bool DeleteByIdAlarm(long alarmId)
        {
            try
            {
                var dbItem = this.alarms.FirstOrDefault(p => p.id == alarmId);

                this.alarms.DeleteObject(dbItem);

                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        public bool DeleteItem(Alarm deletedItem)
        {
            try
            {
                if (deletedItem == null)
                {
                    return false;
                }

                return DeleteByIdAlarm(deletedItem.ID);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        public int DeleteMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (Alarm item in listItems)
                {
                    saveCount += Convert.ToInt32(DeleteItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }

            return -1;
        }
        #endregion

        #region DataView
        /// <summary>
        /// All views in the store, converted to DView in memory after ToList.
        /// </summary>
        public List<DView> GetDataViews()
        {
            try
            {
                return this.dataviews.ToList().Select(l => (DView)l).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return new List<DView>();
        }


        /// <summary>
        /// Views linked to the function through its lazily loaded dataviews collection; a view can
        /// belong to several functions, since each side holds a collection of the other.
        /// </summary>
        public List<DView> GetDataViews(long logFuncId)
        {
            try
            {
                var loggingFunc = this.loggingfunctions.FirstOrDefault(s => s.id == logFuncId);
                if (loggingFunc != null)
                {
                    return loggingFunc.dataviews.ToList().Select(l => (DView)l).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return new List<DView>();
        }


        /// <summary>
        /// Fills parentFunction.DataViews in place; returns true for any non-null function.
        /// </summary>
        public bool GetDataViews(LoggingFunction parentFunction)
        {
            try
            {
                if (parentFunction != null)
                {
                    parentFunction.DataViews = GetDataViews(parentFunction.ID);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public DView GetDataView(long dataViewId)
        {
            try
            {
                return this.dataviews.FirstOrDefault(d => d.id == dataViewId);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return null;
        }

        /// <summary>
        /// Always inserts, with no check for an existing ID and no conflict check.
        /// </summary>
        public bool SaveItem(DView newItem)
        {
            try
            {
                if (newItem == null)
                {
                    return false;
                }

                var dbItem = (dataview)newItem;

                if (newItem.IncludedLoggingFunctions != null)
                {
                    // Each included function is linked through its stored entity, found with
                    // Single; an ID that is not stored throws before the view is added, and the
                    // save returns false.
                    newItem.IncludedLoggingFunctions.ForEach(lf =>
                            {
                                dbItem.loggingfunctions.Add(this.loggingfunctions.Single(dbl => dbl.id == lf.ID));
                            });
                }

                this.dataviews.AddObject(dbItem);

                this.dataviews.MergeOption = MergeOption.OverwriteChanges;

                bool saved = CallSaveChanges(dbItem);
                // Copies the key back to the caller's view after the save, as the site path does.
                newItem.ID = dbItem.id;
                return saved;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }

        public int SaveMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (DView item in listItems)
                {
                    saveCount += Convert.ToInt32(SaveItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }

        private void SaveDataViews(LoggingFunction newLogFunc)
        {
            if (newLogFunc == null)
            {
                return;
            }
            if (newLogFunc.DataViews != null)
            {
                // A view not yet stored is staged as a new child and a stored one takes the
                // values given, as readings are; the caller's SaveChanges writes them.
                newLogFunc.DataViews.ForEach(dv =>
                {
                    // FirstOrDefault also tracks a stored view, which ApplyCurrentValues in the
                    // else branch needs; a view whose ID is not stored goes to SaveDataView under
                    // this function.
                    if (this.dataviews.FirstOrDefault(d => d.id == dv.ID) == null)
                        SaveDataView(dv, newLogFunc.ID);
                    else
                        this.dataviews.ApplyCurrentValues((dataview)dv);
                });
            }
        }

        /// <summary>
        /// Links a new view to its function by adding it to the tracked function's dataviews
        /// collection, which also puts the view into the context as added, so no separate AddObject
        /// is needed.
        /// </summary>
        private dataview SaveDataView(DView newDView, long LogFuncId)
        {
            var parentLogFunc = this.loggingfunctions.FirstOrDefault(l => l.id == LogFuncId);

            this.dataviews.MergeOption = MergeOption.OverwriteChanges;

            if (parentLogFunc != null)
            {
                var dbItem = (dataview)newDView;

                parentLogFunc.dataviews.Add(dbItem);

                return dbItem;
            }
            // Reached when LogFuncId matches no stored function; the exception is not caught here
            // and reaches the public method that started the cascade.
            throw new System.Data.ObjectNotFoundException("Logging Function is not found");
        }


        /// <summary>
        /// No conflict check; only the view's scalar values are copied, so this method does not
        /// change its links to logging functions.
        /// </summary>
        public bool UpdateItem(DView updateItem)
        {
            try
            {
                if (updateItem == null)
                {
                    return false;
                }

                var dbData = this.dataviews.Single(s => s.id == updateItem.ID);

                this.dataviews.ApplyCurrentValues((dataview)updateItem);
                this.dataviews.MergeOption = MergeOption.OverwriteChanges;

               
                return CallSaveChanges(dbData);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public int UpdateMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (DView item in listItems)
                {
                    saveCount += Convert.ToInt32(UpdateItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }

        /// <summary>
        /// An unknown ID makes DeleteObject fail, which the catch turns into false.
        /// </summary>
        public bool DeleteByIdDataView(long dataViewId)
        {
            try
            {
                var dbItem = this.dataviews.FirstOrDefault(p => p.id == dataViewId);

                this.dataviews.DeleteObject(dbItem);

                return CallSaveChanges(dbItem);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public bool DeleteItem(DView deletedItem)
        {
            try
            {
                if (deletedItem == null)
                {
                    return false;
                }

                return DeleteByIdDataView(deletedItem.ID);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return false;
        }


        public int DeleteMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null)
                {
                    return -1;
                }

                int saveCount = 0;

                foreach (DView item in listItems)
                {
                    saveCount += Convert.ToInt32(DeleteItem(item));
                }
                return saveCount;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex);
            }
            return -1;
        }
        #endregion

        #region Database Information
        /// <summary>
        /// Reads the metadata entry named version and parses it with System.Version, so "2.1.3"
        /// becomes 2.1.3. The query is outside the try, so a database failure reaches the caller. A
        /// missing entry leaves the string empty, and any string Version rejects is logged and
        /// replaced by new Version(), which is 0.0.
        /// </summary>
        public Version GetDatabaseVersion()
        {
            var versionString = string.Empty;
            var queries = this.metadatas.Where(p => p.EntryName == "version");
            if(queries.Any())
            {
                versionString = queries.First().Value;
            }
            Version dbVersion;
            try
            {
                dbVersion = new Version(versionString);
            }
            catch
            {
                Log.Error(TAG, string.Format("Database version number has incorrect format: '{0}'.",versionString));
                dbVersion = new Version();
            }

            return dbVersion;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new XapDBEntities object using the connection string found in the 'XapDBEntities' section of the application configuration file.
        /// </summary>
        public XapDBEntities()
            : base("name=XapDBEntities", "XapDBEntities")
        {

            // Lazy loading lets the getters above read navigation collections such as
            // site.loggingfunctions and loggingfunction.data on first access, without explicit
            // Include or Load calls.
            this.ContextOptions.LazyLoadingEnabled = true;

        }

        /// <summary>
        /// Initialize a new XapDBEntities object.
        /// </summary>
        public XapDBEntities(string connectionString)
            : base(connectionString, "XapDBEntities")
        {

            // Same lazy-loading setting as the default constructor, which the navigation reads in
            // this class depend on.
            this.ContextOptions.LazyLoadingEnabled = true;

        }

        /// <summary>
        /// Initialize a new XapDBEntities object.
        /// </summary>
        public XapDBEntities(EntityConnection connection)
            : base(connection, "XapDBEntities")
        {

            // Same lazy-loading setting as the other constructors.
            this.ContextOptions.LazyLoadingEnabled = true;

        }

        #endregion

        #region ObjectSet Properties

        /// <summary>
        /// Each object set is created on first access and then reused for the life of the context;
        /// every method here goes through these properties.
        /// </summary>
        private ObjectSet<alarm> _alarms;

        public ObjectSet<alarm> alarms
        {
            get
            {
                if ((_alarms == null))
                {
                    _alarms = base.CreateObjectSet<alarm>("alarms");
                }
                return _alarms;
            }
        }

        private ObjectSet<dataview> _dataviews;

        public ObjectSet<dataview> dataviews
        {
            get
            {
                if ((_dataviews == null))
                {
                    _dataviews = base.CreateObjectSet<dataview>("dataviews");
                }
                return _dataviews;
            }
        }

        private ObjectSet<loggingfunction> _loggingfunctions;

        public ObjectSet<loggingfunction> loggingfunctions
        {
            get
            {
                if ((_loggingfunctions == null))
                {
                    _loggingfunctions = base.CreateObjectSet<loggingfunction>("loggingfunctions");
                }
                return _loggingfunctions;
            }
        }

        private ObjectSet<site> _sites;

        public ObjectSet<site> sites
        {
            get
            {
                if ((_sites == null))
                {
                    _sites = base.CreateObjectSet<site>("sites");
                }
                return _sites;
            }
        }

        private ObjectSet<metadata> _metadatas;

        public ObjectSet<metadata> metadatas
        {
            get
            {
                if ((_metadatas == null))
                {
                    _metadatas = base.CreateObjectSet<metadata>("metadatas");
                }
                return _metadatas;
            }
        }

        private ObjectSet<datum> _data;

        public ObjectSet<datum> data
        {
            get
            {
                if ((_data == null))
                {
                    _data = base.CreateObjectSet<datum>("data");
                }
                return _data;
            }
        }
        #endregion

        #region AddTo Methods

        /// <summary>
        /// Deprecated Method for adding a new object to the alarms EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToalarms(alarm alarm)
        {
            base.AddObject("alarms", alarm);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the dataviews EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTodataviews(dataview dataview)
        {
            base.AddObject("dataviews", dataview);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the loggingfunctions EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTologgingfunctions(loggingfunction loggingfunction)
        {
            base.AddObject("loggingfunctions", loggingfunction);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the sites EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosites(site site)
        {
            base.AddObject("sites", site);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the metadatas EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTometadatas(metadata metadata)
        {
            base.AddObject("metadatas", metadata);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the data EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTodata(datum datum)
        {
            base.AddObject("data", datum);
        }

        #endregion


    }
}
