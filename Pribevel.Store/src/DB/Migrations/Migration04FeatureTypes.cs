/*
 * Version 4 migration that creates LocalFeatureType and seeds it with three rows, using SQL built
 * by string interpolation. One table-existence check guards both steps, so the seed rows are
 * written only when the table is created now; a database that already has the table gains no rows.
 */
using Pribevel.Utils;
using Pribevel.Utils.Features;
using SQLite;
using System;

namespace Pribevel.Store.DB.Migrations
{
    public class Migration04FeatureTypes : IDbMigration
    {
        public int Version => 4;

        public string Description => "Add Feature Type table.";

        public void Migrate(SQLiteConnection connection)
        {
            if (!connection.TableExists("LocalFeatureType"))
            {
				// The same user id string is written into all three seeded rows.
				var userId = "d9acdb61-97b1-4178-91b1-82b058310817";
				// Feature Type Table
				connection.Execute("CREATE TABLE LocalFeatureType(" +
                    "Id varchar primary key not null, FeatureTypeId varchar not null, DefinitionName varchar not null, FeatureName varchar not null, Shape varchar not null, Colour varchar not null, UserId varchar not null)");

                // Write some default data
				// Boundary
				connection.Execute($"INSERT INTO LocalFeatureType(Id, FeatureTypeId, DefinitionName, FeatureName, Shape, Colour, UserId) " +
					$"VALUES('{Guid.NewGuid().ToKey()}','13f76a2a-e896-4535-8fb8-fc344e93ab3a','linearization','boundary','{SupportedFeatureShapes.Rectangle}','#FF0000','{userId}')");
				// Row
				connection.Execute($"INSERT INTO LocalFeatureType(Id, FeatureTypeId, DefinitionName, FeatureName, Shape, Colour, UserId) " +
					$"VALUES('{Guid.NewGuid().ToKey()}','1809e803-dd9b-4087-a271-3331a2f5999c','linearization','row','{SupportedFeatureShapes.Quadrilateral}','#008000','{userId}')");
				// Block
				connection.Execute($"INSERT INTO LocalFeatureType(Id, FeatureTypeId, DefinitionName, FeatureName, Shape, Colour, UserId) " +
					$"VALUES('{Guid.NewGuid().ToKey()}','5873fe8a-4cbf-40f1-a34f-ea13d7aca6fc','linearization','block','{SupportedFeatureShapes.Quadrilateral}','#0000FF','{userId}')");
			}
        }
    }
}
