/*
 * Version 3 migration that creates the LocalSurveyStation table only when it is missing; an
 * existing table is left untouched, and the version is recorded in either case.
 */
using SQLite;
using System;

namespace Pribevel.Store.DB.Migrations
{
    public class Migration03SurveyStations : IDbMigration
    {
        public int Version => 3;

        public string Description => "Add Survey Station table.";

        public void Migrate(SQLiteConnection connection)
        {
            if (!connection.TableExists("LocalSurveyStation"))
            {
                connection.Execute("CREATE TABLE LocalSurveyStation(" +
                    "Id varchar primary key not null, WorkspaceId varchar not null, Name varchar not null, Category varchar not null, " +
                    "X float, Y float not null, Z float not null, UserId varchar not null)");
            }
        }
    }
}
