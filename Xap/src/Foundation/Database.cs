/*
 * Hands out database adapters: the shared remote adapter when UseRemoteDatabase is set, otherwise
 * a new SQL Server or SQLite adapter chosen by the command-line setting. Calls pass through one
 * lock, and any failure is logged and returns null.
 */
using System;
using System.Threading;
using Valmebex.Data;
using Valmebex.Utilities;

namespace Xap.Foundation
{
    public static class Database
    {
        private const string TAG = "Database";
        /// <summary>
        /// Only one thread at a time can hold the upgradeable read lock, so GetNewAdapter calls run
        /// one after another.
        /// </summary>
        private static readonly ReaderWriterLockSlim padlock = new ReaderWriterLockSlim();

        /// <summary>
        /// If true, we will attempt to connect to the remote database.
        /// </summary>
        public static bool UseRemoteDatabase { get; set; }

        private static IDBAdapter m_RemoteAdapter = null;
        /// <summary>
        /// Gets a new DBAdapter instance.
        /// </summary>
        public static IDBAdapter GetNewAdapter()
        {
            try
            {
                // Entered inside the try and released in the finally block on every return path,
                // including the null returned on error.
                padlock.EnterUpgradeableReadLock();

                if (UseRemoteDatabase)
                {
                    if (m_RemoteAdapter == null)
                    {
                        padlock.EnterWriteLock();
                        padlock.ExitWriteLock();
                    }

                    return m_RemoteAdapter;
                }
                else
                {
                    // Any database type other than SQL_SERVER falls through to SQLite.
                    Xap.Application.DatabaseType dbType = Xap.Application.CommandLine.DatabaseAdapter;
                    if (dbType == Xap.Application.DatabaseType.SQL_SERVER)
                    {
                        return XapDatabase.XapDBAdapter.GetNewAdapter();
                    }
                    else
                    {
                        return XapDatabase.Sqlite.XapDBSqliteAdapter.GetNewAdapter();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, string.Format("Error creating {0} adapter.", UseRemoteDatabase ? "remote" : "local"));
                Log.Error(TAG, ex);
                // Callers get null instead of an exception.
                return null;
            }
            finally
            {
                padlock.ExitUpgradeableReadLock();
            }
        }
    }
}
