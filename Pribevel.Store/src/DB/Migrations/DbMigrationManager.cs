using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pribevel.Store.DB.Migrations
{
	/// <summary>
	/// Manages migrations in the DB, does not assume use of EntityFramework Migrations
	/// </summary>
    public class DbMigrationManager : IDbMigrationManager
    {
		/// <summary>
		/// Version is the primary key of the tracking table, so each registered Version must be
		/// unique.
		/// </summary>
		private readonly List<IDbMigration> _migrations = new List<IDbMigration>();
		private readonly string _dbPath;
		public string MigrationsTable { get; }

		/// <param name="dbPath">File path to where to find the Database</param>
		/// <param name="migrationsTable">
		/// Name of the table to use to track which migrations are applied. It will be created if doesn't 
		/// exist. Default is "Migrations"
		/// </param>
		public DbMigrationManager(string dbPath, string migrationsTable = "Migrations")
        {
            _dbPath = dbPath;
			MigrationsTable = migrationsTable;
            // Creates the folder holding the database file so SQLite can create the file on first
            // open. CreateDirectory does nothing if the folder already exists.
            var folder = Path.GetDirectoryName(_dbPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

		/// <summary>
		/// Register a migration with the manager, applied in order of Version value,
		/// not the order of registration
		/// </summary>
		public void AddMigration(IDbMigration migration)
        {
            _migrations.Add(migration);
        }

		/// <summary>
		/// Connects to database and applies all unapplied migrations
		/// </summary>
        public void ApplyMigrations()
        {
            using (var connection = new SQLiteConnection(_dbPath))
            {
                try
                {
                    // Only migrations above the highest recorded Version run. For example, with 2
                    // recorded and 1 to 4 registered, 3 then 4 run. A gap below the recorded
                    // maximum is never filled.
                    var initialVersion = GetMigrationVersion(connection, MigrationsTable);
                    var migrationQuery = _migrations
                        .Where(x => x.Version > initialVersion)
                        .OrderBy(x => x.Version);
                    foreach (var migration in migrationQuery)
                    {
                        ApplyMigration(connection, MigrationsTable, migration);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        private static int GetMigrationVersion(SQLiteConnection connection, string migrationsTable)
        {
            if (!connection.TableExists(migrationsTable))
            {
                // A newly created tracking table counts as version 0, so every registered
                // migration with a positive Version runs.
                connection.Execute($"CREATE TABLE {migrationsTable}(Version INTEGER PRIMARY KEY, Description TEXT NOT NULL)");
                return 0;
            }
            else
            {
                // MAX over an empty table yields NULL, which comes back empty and maps to version
                // 0.
                var response = connection.ExecuteScalar<string>($"SELECT cast(MAX(Version) as varchar) FROM {migrationsTable}");
                if (!string.IsNullOrEmpty(response))
                {
                    return int.Parse(response);
                }
                return 0;
            }
        }

        private static void ApplyMigration(
            SQLiteConnection connection,
            string migrationsTable,
            IDbMigration migration)
        {
            // The migration body and its tracking row commit together, so a migration is recorded
            // only once its body has finished.
            connection.BeginTransaction();
            migration.Migrate(connection);
            connection.Execute($"INSERT INTO {migrationsTable} VALUES (?, ?)", migration.Version, migration.Description);
            connection.Commit();
        }

    }
}
