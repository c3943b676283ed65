using SQLite;

namespace Pribevel.Store.DB.Migrations
{
	/// <summary>
	/// Migration/upgrade to be applied to DB
	/// </summary>
    public interface IDbMigration
    {
		/// <summary>
		/// Version to apply, DbManager applies migrations in order of Version
		/// </summary>
		int Version { get; }
		string Description { get; }
		/// <summary>
		/// Runs inside a transaction opened by the manager.
		/// </summary>
		void Migrate(SQLiteConnection connection);
	}
}
