/*
 * Schema probes that read sqlite_master and table_info, so each migration step can run only when
 * its table or column is missing.
 */
using SQLite;
using System.Linq;

namespace Pribevel.Store.DB
{
    internal static class Extensions
    {
		#region Schema change support
		public static bool TableExists(this SQLiteConnection connection, string tableName)
        {
            var cmd = connection.CreateCommand($"SELECT 1 FROM sqlite_master WHERE type='table' AND name = ?", tableName);
            // SELECT 1 returns a row only when a table with exactly that name exists; when there
            // is none, the scalar is null or empty and the result is false.
            var result = cmd.ExecuteScalar<string>();
            return !string.IsNullOrEmpty(result);
        }

        public static bool ColumnExists(this SQLiteConnection connection, string tableName, string columnName)
        {
            // A missing table returns false before table_info is read. Column names are compared
            // case-insensitively, so "parentid" matches ParentId.
            if (connection.TableExists(tableName))
            {
                var colInfo = connection.GetTableInfo(tableName);
                return colInfo
                    .Any(c => c.Name.Equals(columnName, System.StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                return false;
            }
        }
		#endregion
  }
}
