using System;
using System.Collections.Generic;
using System.Data.EntityClient;
using System.Linq;
using System.Linq.Expressions;
using Valmebex.Data;
using Valmebex.Utilities;

namespace XapDatabase.Sqlite
{
    /// <summary>
    /// Entity context for the local database, exposed through the data adapter interface.
    /// </summary>
    internal class XapSqliteDBEntities : System.Data.Objects.ObjectContext, IDBAdapter, IDisposable
    {
        /// <summary>Sqlite DB Entities</summary>
        private const string TAG = "Sqlite DB Entities";

        /// <summary>
        /// Each set is created lazily by its property getter and reused for the lifetime of the
        /// context.
        /// </summary>
        private System.Data.Objects.ObjectSet<alarm> _alarms;
        private System.Data.Objects.ObjectSet<datum> _data;
        private System.Data.Objects.ObjectSet<dataview> _dataviews;
        private System.Data.Objects.ObjectSet<loggingfunction> _loggingfunctions;
        private System.Data.Objects.ObjectSet<metadata> _metadatas;
        private System.Data.Objects.ObjectSet<site> _sites;

        #region Constructors

        /// <summary>Initializes a new context using the connection string from the configuration file.</summary>
        public XapSqliteDBEntities()
            : base("name=XapSqliteDBEntities", "XapSqliteDBEntities")
        {
            // Lazy loading is required by the many reads through navigation properties such as
            // site.loggingfunctions and loggingfunction.data. Without it, those collections would
            // be empty unless they were loaded explicitly.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>Initializes a new context with the given connection string.</summary>
        /// <param name="connectionString">The connection string.</param>
        public XapSqliteDBEntities(string connectionString)
            : base(connectionString, "XapSqliteDBEntities")
        {
            // Same lazy-loading requirement as the default constructor.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>Initializes a new context with the given entity connection.</summary>
        /// <param name="connection">The connection.</param>
        public XapSqliteDBEntities(EntityConnection connection)
            : base(connection, "XapSqliteDBEntities")
        {
            // Same lazy-loading requirement as the default constructor.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        #endregion Constructors

        #region Object Sets

        /// <summary>Gets the alarms set.</summary>
        public System.Data.Objects.ObjectSet<alarm> alarms
        {
            get
            {
                // The set is created on first use and cached for the lifetime of the context.
                if (_alarms == null)
                {
                    _alarms = this.CreateObjectSet<alarm>("alarms");
                }
                return _alarms;
            }
        }

        /// <summary>Gets the data set.</summary>
        public System.Data.Objects.ObjectSet<datum> data
        {
            get
            {
                if (_data == null)
                {
                    _data = this.CreateObjectSet<datum>("data");
                }
                return _data;
            }
        }

        /// <summary>Gets the data views set.</summary>
        public System.Data.Objects.ObjectSet<dataview> dataviews
        {
            get
            {
                if (_dataviews == null)
                {
                    _dataviews = this.CreateObjectSet<dataview>("dataviews");
                }
                return _dataviews;
            }
        }

        /// <summary>Gets the logging functions set.</summary>
        public System.Data.Objects.ObjectSet<loggingfunction> loggingfunctions
        {
            get
            {
                if (_loggingfunctions == null)
                {
                    _loggingfunctions = this.CreateObjectSet<loggingfunction>("loggingfunctions");
                }
                return _loggingfunctions;
            }
        }

        /// <summary>Gets the metadata set.</summary>
        public System.Data.Objects.ObjectSet<metadata> metadatas
        {
            get
            {
                if (_metadatas == null)
                {
                    _metadatas = this.CreateObjectSet<metadata>("metadatas");
                }
                return _metadatas;
            }
        }

        /// <summary>Gets the sites set.</summary>
        public System.Data.Objects.ObjectSet<site> sites
        {
            get
            {
                if (_sites == null)
                {
                    _sites = this.CreateObjectSet<site>("sites");
                }
                return _sites;
            }
        }

        #endregion Object Sets

        #region AddTo Methods

        /// <summary>Adds an alarm to the alarms set.</summary>
        public void AddToalarms(alarm alarm)
        {
            this.AddObject("alarms", alarm);
        }

        /// <summary>Adds a datum to the data set.</summary>
        public void AddTodata(datum datum)
        {
            this.AddObject("data", datum);
        }

        /// <summary>Adds a data view to the data views set.</summary>
        public void AddTodataviews(dataview dataview)
        {
            this.AddObject("dataviews", dataview);
        }

        /// <summary>Adds a logging function to the logging functions set.</summary>
        public void AddTologgingfunctions(loggingfunction loggingfunction)
        {
            this.AddObject("loggingfunctions", loggingfunction);
        }

        /// <summary>Adds a metadata entry to the metadata set.</summary>
        public void AddTometadatas(metadata metadata)
        {
            this.AddObject("metadatas", metadata);
        }

        /// <summary>Adds a site to the sites set.</summary>
        public void AddTosites(site site)
        {
            this.AddObject("sites", site);
        }

        #endregion AddTo Methods

        /// <summary>Calls the save changes.</summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        private bool CallSaveChanges(System.Data.Objects.DataClasses.EntityObject result)
        {
            try
            {
                // The single point where pending adds, updates and deletes reach the database.
                // Every public write method ends here, so one call can flush changes that other
                // helpers queued earlier.
                this.SaveChanges();

                return true;
            }
            catch (System.Data.OptimisticConcurrencyException)
            {
                // A concurrency conflict is resolved by reloading the entity's state with the
                // in-memory values kept (ClientWins), then saving once more. This second
                // SaveChanges is inside the catch block, so an exception it throws is not caught
                // or logged here and goes to the caller.
                this.Refresh
                    (System.Data.Objects.RefreshMode.ClientWins,
                        result);
                this.SaveChanges();

                return true;
            }
            catch (Exception e)
            {
                // Any other failure is logged and reported as false. Changes still pending in the
                // context stay queued and go out with the next successful SaveChanges.
                Log.Error(TAG, e);
            }

            return false;
        }

        #region Site Operations

        /// <summary>Gets all sites available.</summary>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<Valmebex.Data.Site> GetSites()
        {
            try
            {
                // The rows are materialized with ToList before the cast. The conversion to the
                // data type runs in .NET, where LINQ to Entities could not translate it into SQL.
                return
                    this.sites.ToList()
                        .Select(p => (Valmebex.Data.Site)p)
                        .ToList();
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<Site>();
        }

        /// <summary>Gets the site from ID.</summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public Site GetSiteFromID(long siteId)
        {
            try
            {
                return (Site)this.sites
                    .FirstOrDefault(p => p.id == siteId);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Gets the name of the site from.</summary>
        /// <param name="serial">The serial.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public Site GetSite(int serial)
        {
            try
            {
                return (Site)this.sites
                    .FirstOrDefault(p => p.serialnum == serial);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Gets the name of the site from.</summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public Site GetSite(string name)
        {
            // A blank name returns null without a query, the same result as no match.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            try
            {
                return (Site)this.sites
                    .FirstOrDefault(p => p.name == name);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Gets a site with the specified phone number.</summary>
        /// <param name="phonenr">The phone number.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public Site GetSiteByPhoneNumber(string phonenr)
        {
            // A blank number returns null without a query.
            if (string.IsNullOrWhiteSpace(phonenr))
                return null;

            try
            {
                return (Site)this.sites
                    .FirstOrDefault(p => p.phonenum == phonenr);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Saves only if Not Exists.</summary>
        /// <param name="newItem">Item to be saved.</param>
        /// <param name="cascade">A value indicating whether to save related items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool SaveItem(Site newItem, bool cascade = false)
        {
            // A null item returns false before any database access.
            if (newItem == null) return false;
            try
            {
                site result;

                // Whether a row with this ID exists decides between update and insert. An item
                // whose ID is unset goes down the insert path only if no row has that ID value.
                if (sites.Any(s => s.id == newItem.ID))
                {
                    result = UpdateItem(newItem, cascade);
                }
                else
                {
                    result = SaveSite(newItem, cascade);
                }

                bool saved = this.CallSaveChanges(result);
                // This copies the key back so the caller's object carries the database ID after an
                // insert; the result of the save is returned.
                newItem.ID = result.id;


                return saved;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Saves the site.</summary>
        /// <param name="newItem">The new item.</param>
        /// <param name="cascade">if set to <c>true</c> [cascade].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Site exists in the database</exception>
        private site SaveSite(Site newItem, bool cascade)
        {
            // This runs the conflict test in memory over all sites, for the same reason as in the
            // update path. A match aborts the save before anything is added.
            if (sites.AsEnumerable().Any(s => s.HasConflict(newItem)))
            {
                throw (new ArgumentException("Site exists in the database"));
            }
            // Add entity
            var dbItem = (site)newItem;
            sites.AddObject(dbItem);
            sites.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
            if (cascade)
            {
                // Child logging functions are saved through SaveLoggingFunction, which performs
                // its own SaveChanges. The site row can therefore be written during the cascade,
                // before the final save in SaveItem.
                SaveLoggingFunctions(newItem, cascade);
                SaveAlarms(newItem);
            }
            return dbItem;
        }

        /// <summary>Saves a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <param name="cascade">A value indicating whether to save related items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int SaveMany(IEnumerable<Site> listItems, bool cascade = false)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var site in listItems)
                    {
                        // Convert.ToInt32 maps true to 1 and false to 0, so the total counts the
                        // items that succeeded. For example, three sites with one rejected gives
                        // 2. A null list returns -1, and items saved before an exception stay
                        // saved.
                        total += Convert.ToInt32(SaveItem(site, cascade));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Updates the specified item.</summary>
        /// <param name="updateItem">Item to be updated.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool UpdateItem(Site updateItem)
        {
            try
            {
                if (updateItem != null)
                {
                    var dbItem = UpdateItem(updateItem, false);

                    return this.CallSaveChanges(dbItem);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Updates the specified update item.</summary>
        /// <param name="updateItem">The update item.</param>
        /// <param name="cascade">if set to <c>true</c> [cascade].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Site exists in the database</exception>
        private site UpdateItem(Site updateItem, bool cascade)
        {
            // The conflict check runs before the cascade, so a rejected site update leaves no
            // child changes saved or queued.
            // AsEnumerable loads every site into memory because HasConflict is a .NET method that
            // LINQ to Entities cannot translate into SQL. The cost grows with the number of sites.
            if (sites.AsEnumerable().Any(s => s.HasConflict(updateItem)))
            {
                throw (new ArgumentException("Site exists in the database"));
            }
            if (cascade)
            {
                SaveLoggingFunctions(updateItem, cascade);
                SaveAlarms(updateItem);
            }
            // Update entity

            var dbItem = sites.Single(s => s.id == updateItem.ID);
            // ApplyCurrentValues finds the tracked entity by key. The Single call above ensures
            // that entity is loaded, and it throws if the ID is missing or duplicated.
            sites.ApplyCurrentValues((site)updateItem);
            sites.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
            return dbItem;
        }

        /// <summary>Updates a set of items in the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int UpdateMany(IEnumerable<Site> listItems)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var site in listItems)
                    {
                        // The count is the number of true results. A null list gives -1, and
                        // earlier updates are not rolled back.
                        total += Convert.ToInt32(UpdateItem(site));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Deletes the specified item.</summary>
        /// <param name="deletedItem">Item to be deleted.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteItem(Site deletedItem)
        {
            try
            {
                if (deletedItem != null)
                {
                    return DeleteByIdSite(deletedItem.ID);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes by site ID.</summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteByIdSite(long siteId)
        {
            try
            {
                var dbItem = this.sites
                    .FirstOrDefault(p =>
                        p.id == siteId);

                // The delete is only marked here. CallSaveChanges performs it, and any related
                // rows are handled by the store's relationship rules.
                this.sites.DeleteObject(dbItem);

                return this.CallSaveChanges(dbItem);

            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int DeleteMany(IEnumerable<Site> listItems)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var site in listItems)
                    {
                        // The count is the number of sites deleted. A null list gives -1.
                        total += Convert.ToInt32(DeleteItem(site));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        #endregion Site Operations

        #region LoggingFunction Operations

        /// <summary>Gets the logging function.</summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<LoggingFunction> GetLoggingFunctions(long siteId)
        {
            try
            {
                var parentSite = this.sites
                    .FirstOrDefault(l =>
                        l.id == siteId);

                if (parentSite == null)
                    throw new ArgumentException("Site does not exist in the database");

                // The navigation property loads lazily on first access, which relies on the
                // LazyLoadingEnabled setting in the constructors.
                return
                    parentSite.loggingfunctions.ToList()
                        .Select(l => (LoggingFunction)l)
                        .ToList();
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<LoggingFunction>();
        }

        /// <summary>Gets the logging functions.</summary>
        /// <param name="parentSite">The parent site.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool GetLoggingFunctions(Site parentSite)
        {
            try
            {
                if (parentSite != null)
                {
                    // This replaces the site's list outright. An unknown ID assigns an empty list
                    // and still returns true.
                    parentSite.SiteLoggingFunctions = GetLoggingFunctions(parentSite.ID);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Gets the logging function.</summary>
        /// <param name="logFuncId">The log func id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public LoggingFunction GetLoggingFunction(long logFuncId)
        {
            try
            {
                return (LoggingFunction)this.loggingfunctions
                    .FirstOrDefault(l =>
                        l.id == logFuncId);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Saves only if Not Exists.</summary>
        /// <param name="newItem">Item to be saved.</param>
        /// <param name="cascade">A value indicating whether to save related items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool SaveItem(LoggingFunction newItem, bool cascade = false)
        {
            try
            {
                if (newItem == null) return false;

                loggingfunction dbItem;

                if (this.loggingfunctions.Any(l =>
                    l.id == newItem.ID))
                {
                    dbItem = UpdateItem(newItem, cascade);
                }
                else
                {
                    dbItem = SaveLoggingFunction(newItem, cascade);
                }

                // changes to database are done here
                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Saves the logging function.</summary>
        /// <param name="newItem">The new item.</param>
        /// <param name="cascade">if set to <c>true</c> [cascade].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Logging function exists</exception>
        private loggingfunction SaveLoggingFunction(LoggingFunction newItem, bool cascade)
        {
            var dbItem = (loggingfunction)newItem;

            // get the parent site first
            var parentSite = this.sites
                    .FirstOrDefault(s =>
                        s.id == newItem.ParentSiteID);

            // if the parent Site is found, ensure that the LoggingFunction
            //  doesn't exist already
            if (parentSite != null)
            {
                // The conflict check runs only when the parent site exists. Without a parent, the
                // function is added with no check.
                if (parentSite.loggingfunctions.Any(l => l.HasConflict((LoggingFunction)dbItem)))
                {
                    throw new ArgumentException("Logging function exists");
                }
            }

            this.loggingfunctions.AddObject(dbItem);
            this.loggingfunctions.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;

            // This saves immediately so the database assigns the key. SaveData and SaveDataViews
            // use newItem.ID as the parent key, so the cascade must run after this save. Moving it
            // later would link children to the unsaved ID.
            this.CallSaveChanges(dbItem);
            newItem.ID = dbItem.id;

            // cascade database operation to related items
            if (cascade)
            {
                SaveData(newItem);
                SaveDataViews(newItem);

            }

            // This second save flushes the readings and views the cascade added. When cascade is
            // false, nothing new is pending and the call simply succeeds.
            this.CallSaveChanges(dbItem);

            newItem.ID = dbItem.id;

            return dbItem;
        }

        /// <summary>Saves a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <param name="cascade">A value indicating whether to save related items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int SaveMany(IEnumerable<LoggingFunction> listItems, bool cascade = false)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var logFunc in listItems)
                    {
                        // The count is the number of logging functions saved. A null list gives
                        // -1.
                        total += Convert.ToInt32(SaveItem(logFunc, cascade));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Saves a collection of loggingfunctions for a site.</summary>
        /// <param name="newItem">The new item.</param>
        /// <param name="cascade">if set to <c>true</c> [cascade].</param>
        private void SaveLoggingFunctions(Site newItem, bool cascade = false)
        {
            if (newItem == null)
                return;

            if (newItem.SiteLoggingFunctions != null)
            {
                foreach (var item in newItem.SiteLoggingFunctions)
                {
                    // Each function is sent to update or insert by ID, the same rule SaveItem
                    // uses.
                    if (this.loggingfunctions.Any(lf => lf.id == item.ID))
                    {
                        this.UpdateItem(item, cascade);
                    }
                    else
                    {
                        // Every new function is saved immediately because its key is needed for
                        // the cascade. The site row added before it is saved by that same call.
                        SaveLoggingFunction(item, cascade);
                    }
                }
            }
        }

        /// <summary>Updates the specified item.</summary>
        /// <param name="updateItem">Item to be updated.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool UpdateItem(LoggingFunction updateItem)
        {
            try
            {
                if (updateItem == null) return false;

                var dbItem = UpdateItem(updateItem, false);

                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Updates the specified update item.</summary>
        /// <param name="updateItem">The update item.</param>
        /// <param name="cascade">if set to <c>true</c> [cascade].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Logging function exists</exception>
        private loggingfunction UpdateItem(LoggingFunction updateItem, bool cascade)
        {
            // On update, the children are queued before the conflict check and before the values
            // are applied. If the check throws, those queued children remain in the context and
            // are written by the next successful save.
            if (cascade)
            {
                SaveData(updateItem);
                SaveDataViews(updateItem);

            }
            // get the parent site first
            var parentSite = this.sites
                    .FirstOrDefault(s =>
                        s.id == updateItem.ParentSiteID);

            // if the parent Site is found, ensure that the LoggingFunction
            //  doesn't conflict with an existing one
            if (parentSite != null)
            {
                if (parentSite.loggingfunctions.Any(l => l.HasConflict(updateItem)))
                {
                    throw new ArgumentException("Logging function exists");
                }
            }
            // Update entity

            var dbItem = this.loggingfunctions.Single(s => s.id == updateItem.ID);
            this.loggingfunctions.ApplyCurrentValues((loggingfunction)updateItem);
            this.loggingfunctions.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
            return dbItem;
        }

        /// <summary>Updates a set of items in the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int UpdateMany(IEnumerable<LoggingFunction> listItems)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var logFunc in listItems)
                    {
                        total += Convert.ToInt32(UpdateItem(logFunc));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Deletes the specified item.</summary>
        /// <param name="deletedItem">Item to be deleted.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteItem(LoggingFunction deletedItem)
        {
            try
            {
                if (deletedItem != null)
                {
                    return DeleteByIdLoggingFunction(deletedItem.ID);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes by logging function ID.</summary>
        /// <param name="loggingFunctionId">The logging function id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteByIdLoggingFunction(long loggingFunctionId)
        {
            try
            {
                var dbItem = this.loggingfunctions
                    .FirstOrDefault(p =>
                        p.id == loggingFunctionId);

                this.loggingfunctions.DeleteObject(dbItem);

                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int DeleteMany(IEnumerable<LoggingFunction> listItems)
        {
            try
            {
                if (listItems != null)
                {
                    // with this api, any failure fails the entire process
                    int total = 0;
                    foreach (var logFunc in listItems)
                    {
                        total += Convert.ToInt32(DeleteItem(logFunc));
                    }
                    return total;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        #endregion LoggingFunction Operations

        #region Data Operations

        /// <summary>Gets the data date range.</summary>
        /// <param name="loggingFn">The logging function.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        /// <exception cref="System.ArgumentNullException">block</exception>
        public DateRange GetDataDateRange(LoggingFunction loggingFn)
        {
            try
            {
                if (loggingFn == null)
                {
                    // The exception is caught in the same method, so a null argument logs an error
                    // and returns null rather than throwing to the caller.
                    throw new ArgumentNullException("block");
                }

                var dbLoggingFn = this.loggingfunctions
                    .FirstOrDefault(p =>
                        p.id.Equals(loggingFn.ID));

                if (dbLoggingFn != null)
                {
                    // Min and Max over an empty reading set throw InvalidOperationException. That
                    // exception is caught below, so a function with no readings yields null, the
                    // same result as a missing function.
                    return new DateRange
                            (dbLoggingFn.data.Min(p => p.timestamp),
                            dbLoggingFn.data.Max(p => p.timestamp));
                }

            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Saves the data.</summary>
        /// <param name="newItem">The new item.</param>
        private void SaveData(LoggingFunction newItem)
        {
            if (newItem == null || newItem.DataList == null)
                return;

            this.loggingfunctions
                .FirstOrDefault(lf =>
                    lf.id == newItem.ID);

            foreach (var item in newItem.DataList)
            {
                // The parent ID is stamped onto every item first. newItem.ID must already hold the
                // saved logging function's key, which is why SaveLoggingFunction saves before
                // cascading.
                item.ParentID = newItem.ID;

                // A reading is identified by its timestamp together with its logging function ID,
                // not by a separate ID. Two items in DataList with the same timestamp therefore
                // map to one row.
                var exist = data.FirstOrDefault(db => db.timestamp == item.Timestamp && db.loggingfunction_id == newItem.ID);
                if (exist == null)
                {
                    data.AddObject((datum)item);
                }
                else if (item.Value != null) // temp fix for storing memory nullvalues
                {
                    // A reading with the same key may already be tracked as Added and not yet
                    // saved, for example when the same list was cascaded twice before a save. The
                    // pending copy is detached and the incoming one attached in its place.
                    // ApplyCurrentValues is not used here because it has no stored original values
                    // to compare against.
                    if (ObjectStateManager.GetObjectStateEntry(exist).State == System.Data.EntityState.Added)
                    {
                        data.Detach(exist);
                        data.Attach((datum)item);
                    }
                    else
                    {
                        // For a reading that is already stored, the incoming values are copied
                        // onto the tracked entity, which marks the changed columns as Modified.
                        data.ApplyCurrentValues((datum)item);
                    }
                }
            }
            data.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
        }

        /// <summary>Gets the data l ist.</summary>
        /// <param name="dataId">The data id.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<Data> GetDataInRange(long dataId, DateTime fromDate, DateTime toDate)
        {
            try
            {
                var logFn = this.loggingfunctions.FirstOrDefault(l => l.id == dataId);
                if (logFn != null)
                {
                    // The filter runs in memory over the lazily loaded data collection. Every
                    // reading of the function is loaded before the range is applied, unlike
                    // GetDataList, which filters in the query.
                    return logFn.data
                        .Where(d => d.timestamp >= fromDate && d.timestamp <= toDate)
                        .ToList()
                        .Select(d => (Data)d)
                        .ToList();
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<Data>();
        }

        /// <summary>Gets the data list.</summary>
        /// <param name="loggingFnID">The logging fn ID.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<Data> GetDataList(long loggingFnID, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Both bounds are inclusive. For example, from 10:00 to 11:00 includes readings
                // stamped exactly 10:00 and 11:00.
                var dataCollection = data.Where(l =>
                        l.loggingfunction_id == loggingFnID
                         && l.timestamp >= startDate && l.timestamp <= endDate);

                List<datum> dn = dataCollection.ToList();

                if (dn != null)
                {
                    return dn.ToList()
                        .Select(d => (Data)d)
                        .ToList();
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Gets the minimum max dates.</summary>
        /// <param name="loggingFnID">The logging fn ID.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public DateRange GetMinAndMaxDates(long loggingFnID)
        {
            try
            {
                var dataCollection = data.Where(l =>
                    l.loggingfunction_id == loggingFnID);

                if (dataCollection != null)
                {
                    // As with GetDataDateRange, no readings for this ID makes Min throw. The
                    // exception is logged and the method returns null. The surrounding null check
                    // is always true because Where never returns null.
                    DateTime MinDate = dataCollection.Min(d => d.timestamp);
                    DateTime MaxDate = dataCollection.Max(d => d.timestamp);

                    return new DateRange(MinDate, MaxDate);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Gets the data list.</summary>
        /// <param name="loggingFnID">The logging fn ID.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<Data> GetDataList(long loggingFnID)
        {
            try
            {
                var dn = data.Where(l =>
                        l.loggingfunction_id == loggingFnID).ToList();

                if (dn != null)
                {
                    return dn.ToList()
                        .Select(d => (Data)d)
                        .ToList();
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        /// <summary>Deletes a particular item.</summary>
        /// <param name="deletedItem">The deleted item.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteItem(Data deletedItem)
        {
            try
            {
                if (deletedItem != null)
                {
                    // The parent is resolved first because the reading has no ID of its own.
                    var loggingFn = this.loggingfunctions.FirstOrDefault(p =>
                            p.id == deletedItem.ParentID);

                    // A reading is found by its parent and timestamp, the same key SaveData uses.
                    // ParentID must name an existing logging function, otherwise loggingFn is null
                    // and the lookup throws. The exception is caught and false is returned.
                    var dbItem = loggingFn.data.FirstOrDefault(l => l.loggingfunction_id == loggingFn.id
                        && l.timestamp == deletedItem.Timestamp);

                    this.data.DeleteObject(dbItem);

                    return this.CallSaveChanges(dbItem);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        #endregion Data Operations

        #region Alarm Operations

        /// <summary>Gets the alarms.</summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<Alarm> GetAlarms(long siteId)
        {
            try
            {
                var parentSite = this.sites
                    .FirstOrDefault(s =>
                        s.id == siteId);

                if (parentSite != null)
                {
                    return
                        parentSite.alarms.ToList()
                            .Select(l => (Alarm)l)
                            .ToList();
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<Alarm>();
        }

        /// <summary>Gets the alarms.</summary>
        /// <param name="parentSite">The parent site.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool GetAlarms(Site parentSite)
        {
            try
            {
                if (parentSite != null)
                {
                    // The list is replaced, and an unknown site ID gives an empty list while the
                    // method still returns true.
                    parentSite.AlarmList = GetAlarms(parentSite.ID);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Gets the alarm.</summary>
        /// <param name="alarmId">The alarm id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public Alarm GetAlarm(long alarmId)
        {
            try
            {
                return (Alarm)this.alarms
                    .FirstOrDefault(a =>
                        a.id == alarmId);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        //SAVE OPERATIONS
        /// <summary>Saves only if Not Exists.</summary>
        /// <param name="newItem">Item to be saved.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool SaveItem(Alarm newItem)
        {
            try
            {
                if (newItem == null) return false;

                if (this.alarms.Any(a =>
                    a.id == newItem.ID))
                {
                    // An existing alarm is updated and saved by UpdateItem itself. Its result is
                    // returned directly, without going through the save below.
                    return UpdateItem(newItem);
                }
                alarm dbItem = SaveAlarm(newItem);

                // changes to database are done here
                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Saves the alarm.</summary>
        /// <param name="newAlarm">The new alarm.</param>
        /// <returns></returns>
        private alarm SaveAlarm(Alarm newAlarm)
        {
            var dbItem = (alarm)newAlarm;
            // The alarm is only queued here. The caller's SaveChanges writes it.
            alarms.AddObject(dbItem);
            alarms.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
            return dbItem;
        }

        /// <summary>Saves a collection of alarms for a site.</summary>
        /// <param name="newItem">The new item.</param>
        private void SaveAlarms(Site newItem)
        {
            if (newItem == null)
                return;

            if (newItem.AlarmList != null)
            {
                foreach (var item in newItem.AlarmList)
                {
                    if (alarms.Any(lf => lf.id == item.ID))
                    {
                        // An existing alarm is saved immediately inside UpdateItem, while a new
                        // alarm is only queued. A failed update is logged there and does not stop
                        // the loop.
                        UpdateItem(item);
                    }
                    else
                    {
                        SaveAlarm(item);
                    }
                }
            }
        }

        /// <summary>Saves a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int SaveMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    // Each alarm is saved on its own, so a failure affects only that item and the
                    // count excludes it.
                    total += Convert.ToInt32(SaveItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Updates the specified item.</summary>
        /// <param name="updateItem">Item to be updated.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool UpdateItem(Alarm updateItem)
        {
            try
            {
                if (updateItem == null) return false;
                var dbItem = this.alarms.Single(s => s.id == updateItem.ID);
                this.alarms.ApplyCurrentValues((alarm)updateItem);
                this.alarms.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return false;
        }

        /// <summary>Updates a set of items in the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int UpdateMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    total += Convert.ToInt32(UpdateItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        //DELETE OPERATIONS
        /// <summary>Deletes by alarm ID.</summary>
        /// <param name="alarmId">The alarm id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteByIdAlarm(long alarmId)
        {
            try
            {
                var dbItem = this.alarms
                    .FirstOrDefault(p =>
                        p.id == alarmId);

                this.alarms.DeleteObject(dbItem);

                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes the specified item.</summary>
        /// <param name="deletedItem">Item to be deleted.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteItem(Alarm deletedItem)
        {
            try
            {
                if (deletedItem != null)
                {
                    return DeleteByIdAlarm(deletedItem.ID);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int DeleteMany(IEnumerable<Alarm> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    total += Convert.ToInt32(DeleteItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        #endregion Alarm Operations

        #region DView Operations

        /// <summary>Gets the data view list.</summary>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<DView> GetDataViews()
        {
            try
            {
                return
                    this.dataviews.ToList()
                        .Select(l => (DView)l)
                        .ToList();
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<DView>();
        }

        /// <summary>Gets the data views.</summary>
        /// <param name="logFuncId">The log func id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public List<DView> GetDataViews(long logFuncId)
        {
            try
            {
                var parentLogFunc = this.loggingfunctions
                    .FirstOrDefault(s =>
                        s.id == logFuncId);

                if (parentLogFunc != null)
                {
                    return
                        parentLogFunc.dataviews.ToList()
                            .Select(l => (DView)l)
                            .ToList();
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return new List<DView>();
        }

        /// <summary>Gets the data views.</summary>
        /// <param name="parentFunction">The parent function.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool GetDataViews(LoggingFunction parentFunction)
        {
            try
            {
                if (parentFunction != null)
                {
                    // The list is replaced. An unknown function ID gives an empty list and the
                    // method still returns true.
                    parentFunction.DataViews = GetDataViews(parentFunction.ID);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }


        /// <summary>Gets the data view.</summary>
        /// <param name="dataViewId">The data view id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public DView GetDataView(long dataViewId)
        {
            try
            {
                return (DView)this.dataviews
                    .FirstOrDefault(d =>
                        d.id == dataViewId);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return null;
        }

        //SAVE OPERATIONS
        /// <summary>Saves only if Not Exists.</summary>
        /// <param name="newItem">Item to be saved.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool SaveItem(DView newItem)
        {
            try
            {

                if (newItem == null) return false;
                // A view saved this way is always inserted, even if its ID already exists. It is
                // not routed to UpdateItem as alarms are.
                var dbItem = (dataview)newItem;
                if (newItem.IncludedLoggingFunctions != null)
                {
                    // Each included logging function must already exist. Single throws for a
                    // missing or duplicated ID, and the whole view is then rejected, logged and
                    // reported as false.
                    newItem.IncludedLoggingFunctions
                        .ForEach(lf =>
                            dbItem.loggingfunctions
                                .Add(this.loggingfunctions
                                    .Single(dbl =>
                                        dbl.id == lf.ID)));
                }

                this.dataviews.AddObject(dbItem);
                this.dataviews.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
                bool saved = this.CallSaveChanges(dbItem);
                newItem.ID = dbItem.id;
                return saved;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }

            return false;
        }

        /// <summary>Saves a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int SaveMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    // Each view is committed separately by its own SaveChanges. The count is the
                    // number that succeeded.
                    total += Convert.ToInt32(SaveItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        /// <summary>Saves the data views.</summary>
        /// <param name="newLogFunc">The new log func.</param>
        private void SaveDataViews(LoggingFunction newLogFunc)
        {
            if (newLogFunc == null)
                return;

            if (newLogFunc.DataViews != null)
            {
                // A stored view takes the values given instead of being added again.
                newLogFunc.DataViews.ForEach(dv =>
                    {
                        if (this.dataviews.FirstOrDefault(d => d.id == dv.ID) == null)
                            SaveDataView(dv, newLogFunc.ID);
                        else
                            this.dataviews.ApplyCurrentValues((dataview)dv);
                    });
            }
        }

        /// <summary>Saves the data view.</summary>
        /// <param name="newDView">The new d view.</param>
        /// <param name="LogFuncId">The id of the parent logging function.</param>
        /// <returns></returns>
        /// <exception cref="System.Data.ObjectNotFoundException">Logging Function is not found</exception>
        private dataview SaveDataView(DView newDView, long LogFuncId)
        {
            // Get Logging function which has been saved
            var parentLogFunc = this.loggingfunctions.FirstOrDefault(l => l.id == LogFuncId);
            // The merge option is set before the parent check, so it changes even when this call
            // throws.
            this.dataviews.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;

            if (parentLogFunc != null)
            {
                var dbItem = (dataview)newDView;
                // Adding the view through the parent's navigation collection sets the link. The
                // view is then saved by the caller's next SaveChanges, not here.
                parentLogFunc.dataviews.Add(dbItem);
                return dbItem;
            }
            else
            {
                // This exception propagates out of the cascade. In the public save and update
                // methods, it lands in their catch block, which makes them return false.
                throw (new System.Data.ObjectNotFoundException("Logging Function is not found"));
            }
        }


        /// <summary>Updates the specified item.</summary>
        /// <param name="updateItem">Item to be updated.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool UpdateItem(DView updateItem)
        {
            try
            {
                if (updateItem == null) return false;

                var dbItem = this.dataviews.Single(s => s.id == updateItem.ID);
                this.dataviews.ApplyCurrentValues((dataview)updateItem);
                this.dataviews.MergeOption = System.Data.Objects.MergeOption.OverwriteChanges;
                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Updates a set of items in the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int UpdateMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    total += Convert.ToInt32(UpdateItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        //DELETE OPERATIONS
        /// <summary>Deletes by dataview ID.</summary>
        /// <param name="dataViewId">The DataView id.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteByIdDataView(long dataViewId)
        {
            try
            {
                var dbItem = this.dataviews
                    .FirstOrDefault(p =>
                        p.id == dataViewId);

                this.dataviews.DeleteObject(dbItem);

                return this.CallSaveChanges(dbItem);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes the specified item.</summary>
        /// <param name="deletedItem">Item to be deleted.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public bool DeleteItem(DView deletedItem)
        {
            try
            {
                if (deletedItem != null)
                {
                    return DeleteByIdDataView(deletedItem.ID);
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return false;
        }

        /// <summary>Deletes a set of items from the specified set.</summary>
        /// <param name="listItems">The list items.</param>
        /// <returns></returns>
        /// <exception cref="System:Exception"></exception>
        public int DeleteMany(IEnumerable<DView> listItems)
        {
            try
            {
                if (listItems == null) return -1;

                int total = 0;
                foreach (var item in listItems)
                {
                    total += Convert.ToInt32(DeleteItem(item));
                }
                return total;
            }
            catch (Exception e)
            {
                Log.Error(TAG, e);
            }
            return -1;
        }

        #endregion DView Operations

        /// <summary>Gets the database version.</summary>
        /// <returns></returns>
        public Version GetDatabaseVersion()
        {
            var sValue = string.Empty;
            // The schema version is the metadata row named "version". If several rows have that
            // name, the first one is used.
            var items = metadatas.Where(p => p.EntryName == "version");
            if (items.Any())
                sValue = items.First().Value;

            Version ver;
            try
            {
                // Any value that Version cannot parse is logged below and replaced by the default
                // Version, 0.0, so callers always receive a non-null version.
                ver = new Version(sValue);
            }
            catch
            {
                Log.Error(TAG, string.Format("Database version number has incorrect format: '{0}'.", sValue));
                // The default Version is 0.0, which lets callers treat an unreadable version as
                // the lowest possible one.
                ver = new Version();
            }
            return ver;
        }
    }

}
