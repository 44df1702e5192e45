using System;
using System.IO;
using System.Configuration;
using Valmebex.Data;
using Valmebex.Utilities;

namespace XapDatabase.Sqlite
{
    /// <summary>
    /// Acquires the interface for access to the sqlite database
    /// </summary>
    public static class XapDBSqliteAdapter
    {
        /// <summary>
        /// TAG used by Log class to enable easier debugging
        /// </summary>
        private const string TAG = "Sqlite DB Adapter";
        /// <summary>
        /// Name of the database file
        /// </summary>
        private const string databaseName = "XapDB";
        /// <summary>
        /// Returns an object that can be used to access the database
        /// </summary>
        /// <returns>IDBAdapter interface that can be cast to the proper database objects</returns>
        public static IDBAdapter GetNewAdapter()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["XapSqliteDBEntities"];
            string connectionString = settings.ConnectionString;

            DirectoryInfo sharedData = DataLocation.GetSharedDataLocation(null, "Valmebex");
            // The configured connection string is a format pattern whose {0} placeholder becomes
            // the shared data folder path, so the database is always looked up in that folder.
            string xapDatabaseProvider = string.Format(connectionString, sharedData.FullName);

            // Check whether XapDB exists
            string databaseLocation = Path.Combine(sharedData.FullName, databaseName);
            // Only a missing file is replaced by the blank template; an existing one is never
            // overwritten.
            if (!File.Exists(databaseLocation))
            {
                Log.Message(TAG, String.Format("Sqlite XapDB does not exist @ {0}", databaseLocation));

                byte[] xapDBFile = Properties.Files.BlankXapDB;
                if (!DataLocation.ByteArrayToFile(databaseLocation, xapDBFile))
                {
                    Log.Message(TAG, "Error occured saving Sqlite BlankXapDB to XapDB");
                }
            }

            // The adapter is returned even when writing the blank template failed; that failure is
            // only logged.
            return new XapSqliteDBEntities(xapDatabaseProvider);
        }
    }
}
