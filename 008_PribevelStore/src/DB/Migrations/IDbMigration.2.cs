using SQLite;

namespace Pribevel.Store.DB.Migrations
{
    public interface IDbMigration
    {
        int Version { get; }
        string Description { get; }
        void Migrate(SQLiteConnection connection);
    }
}
