/*
 * Adds schema checks to a SQLite connection, each counting matching rows in the SQLite catalog and
 * reading that count as a bool.
 */
using SQLite;

namespace Pribevel.Store.DB
{
    static class Extensions
    {
        internal static bool TableExists(this SQLiteConnection connection, string table)
        {
            return connection.ExecuteScalar<bool>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?", table);
        }

        internal static bool ColumnExists(this SQLiteConnection connection, string table, string column)
        {
            return connection.ExecuteScalar<bool>("SELECT COUNT(*) AS CNTREC FROM pragma_table_info(?) WHERE name=?", table, column);
        }
    }
}
