namespace Pribevel.Store.DB.Migrations
{
	/// <summary>
	/// Manages migrations in the DB, does not assume use of EntityFramework Migrations
	/// </summary>
    public interface IDbMigrationManager
    {
		/// <summary>
		/// Name of the table used to track which migrations are applied.
		/// Default, common to mobile, "Migrations"
		/// </summary>
		string MigrationsTable { get; }

		/// <summary>
		/// Register a migration with the manager, applied in order of Version value,
		/// not the order of registration
		/// </summary>
		void AddMigration(IDbMigration migration);

		/// <summary> 
		/// Connects to database and applies all unapplied migrations
		/// </summary>
		void ApplyMigrations();
    }
}
