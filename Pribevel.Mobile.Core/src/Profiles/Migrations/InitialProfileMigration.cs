/*
 * Version 1 migration that creates the SerializedProfile table with the columns
 * SerializedProfilev1 maps. Creation is skipped when a table of that name already exists, so a
 * rerun changes nothing.
 */
using Pribevel.Store.DB.Migrations;
using SQLite;

namespace Pribevel.Mobile.Core.Profiles.Migrations
{
    public class InitialProfileMigration : IDbMigration
    {
        public int Version => 1;
        public string Description => "Initial profile migration.";

        public void Migrate(SQLiteConnection connection)
        {
            if (TableExists(connection, "SerializedProfile") == false)
            {
                connection.Execute("CREATE TABLE SerializedProfile (Id varchar primary key not null " +
                          ", Name varchar " +
                          ", ProfileType varchar " +
                          ", ReadOnly integer " +
                          ", Hidden integer " +
                          ", JsonText varchar not null " +
                          ", UserId varchar" +
                          ")");
            }
        }

        /// <summary>
        /// Counts sqlite_master table entries with the given name; the count converts to bool, so 0
        /// is false and 1 is true.
        /// </summary>
        private static bool TableExists(SQLiteConnection connection, string table)
        {
            return connection.ExecuteScalar<bool>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?", table);
        }
    }
}
