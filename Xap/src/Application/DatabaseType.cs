/*
 * Names the two supported database kinds, SQL Server and SQLite.
 */
namespace Xap.Application
{
    public enum DatabaseType
    {
        SQL_SERVER,
        SQLITE
    }
}
