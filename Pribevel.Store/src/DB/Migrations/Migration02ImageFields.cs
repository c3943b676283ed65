/*
 * Version 2 migration that adds two columns to LocalImage: ParentId with its index, and
 * MetaDataValues. Each column is checked first, so a database that already has one skips that
 * step.
 */
using SQLite;
using System;

namespace Pribevel.Store.DB.Migrations
{
    //New fields for the basic Image entity
    public class Migration02ImageFields : IDbMigration
    {
        public int Version => 2;

        public string Description => "Add additional Image fields - ParentId and MetaData";

        public void Migrate(SQLiteConnection connection)
        {
            AddParentId(connection);
            AddImageMetadata(connection);
        }

        private void AddParentId(SQLiteConnection connection)
        {
            if (!connection.ColumnExists("LocalImage", "ParentId"))
            {
                // ParentId stays nullable, so existing images read null.
                connection.Execute("ALTER TABLE LocalImage ADD COLUMN ParentId varchar null");
                connection.Execute("CREATE INDEX LocalImage_ParentId ON LocalImage(ParentId)");
            }
        }

        private void AddImageMetadata(SQLiteConnection connection)
        {
            if (!connection.ColumnExists("LocalImage", "MetaDataValues"))
            {
                // NOT NULL in ADD COLUMN needs a non-null default, so existing images get an empty
                // string.
                connection.Execute("ALTER TABLE LocalImage ADD COLUMN MetaDataValues varchar not null DEFAULT ''");
            }
        }
    }
}
