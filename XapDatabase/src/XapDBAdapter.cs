using Valmebex.Data;

namespace XapDatabase
{
    /// <summary>
    /// Acquires the interface for access to the SQL Server database
    /// </summary>
    public static class XapDBAdapter
    {
        /// <summary>
        /// Returns an object that can be used to access the database
        /// </summary>
        /// <returns>IDBAdapter interface over the "XapDBEntities" connection string</returns>
        public static IDBAdapter GetNewAdapter()
        {
            return new XapDBEntities();
        }
    }
}
