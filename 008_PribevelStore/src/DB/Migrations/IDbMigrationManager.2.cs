namespace Pribevel.Store.DB.Migrations
{
    public interface IDbMigrationManager
    {
        string MigrationsTable { get; }
        void AddMigration(IDbMigration migration);
        void ApplyMigrations();
    }
}
