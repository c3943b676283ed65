/*
 * Version 1 migration that brings three kinds of database to one common schema: an empty file, an
 * existing common database, and a mobile database holding *Target and SnapshotRecord tables.
 * Migrate creates the common tables and indexes when LocalCollection is absent. If
 * CollectionTarget exists, it then copies the mobile rows into those tables and drops the mobile
 * tables. Last, it adds RefImageryId and the collection AttributeValues column where they are
 * missing. All steps share the connection and transaction opened by DbMigrationManager, which
 * records version 1 only after Migrate returns.
 */
using Pribevel.Store.DB.Entities;
using Pribevel.Utils.Features;
using SQLite;
using System;

namespace Pribevel.Store.DB.Migrations
{
	/// <summary>
	/// Initial migration. If we are not a common project, create the initial DB tables. 
	/// Mobile tables are moved over to the common tables.
	/// </summary>
	internal class InitialMigration : IDbMigration
    {
		/// <summary>
		/// On an empty Migrations table, MAX(Version) is null, so the start version is 0 and this
		/// migration runs. Once version 1 is recorded, it is never selected again.
		/// </summary>
		public int Version => 1;

		public string Description => "Initial migration, bring all db variants up to same state to allow consistant upgrades moving forward";

		public void Migrate(SQLiteConnection connection)
		{
			// A mobile database also lacks LocalCollection, so it receives the new tables here
			// first and the move below has somewhere to write.
			if (!IsCommonSchema(connection))
			{
				InitializeDatabase(connection);
			}
			// CollectionTarget is dropped during the move, so any later check of this database no
			// longer counts it as mobile.
			if (IsMobile(connection))
			{
				UpdateMobileToCommon(connection);
			}
			// These two run on every path. On a schema just created above, RefImageryId already
			// exists and is skipped, while AttributeValues is missing from the CREATE TABLE and is
			// added.
			AddRefImageryId(connection);
			AddCollectionAttributes(connection);
		}

		/// <summary>
		/// Creates ten tables and their indexes without IF NOT EXISTS, so it relies on
		/// IsCommonSchema being false. A CREATE for a table that already exists throws and aborts
		/// the migration.
		/// </summary>
		private void InitializeDatabase(SQLiteConnection connection)
		{
			connection.Execute("CREATE TABLE LocalAttributeDefinition (Id varchar primary key not null ,ImageryTypeId varchar ,Name varchar not null ,UserId varchar not null )");
			connection.Execute("CREATE TABLE LocalAttributeType(Id varchar primary key not null, AttributeDefinitionId varchar, Name varchar not null, DataType varchar not null, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalCollection(Id varchar primary key not null, DatasetId varchar not null, Name varchar, LabelValues varchar, UploadStatus varchar, UploadError varchar, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalDataset(Id varchar primary key not null, WorkspaceId varchar not null, Name varchar, UserId varchar not null)");
			// RefImageryId is not null with no default here, so every insert must supply it; the
			// entity's empty-string default does that.
			connection.Execute("CREATE TABLE LocalFeature(Id varchar primary key not null, ImageryId varchar not null, FeatureTypeId varchar not null, ImageTypeId varchar not null, RefImageryId varchar not null, PointsJson varchar not null, UserId varchar not null)");
			// ParentId and MetaDataValues are not created here; Migration02ImageFields adds them.
			connection.Execute("CREATE TABLE LocalImage(Id varchar primary key not null, ImageryId varchar, ImageTypeId varchar, Filename varchar, ThumbnailFilename varchar, MimeType varchar, SensorType varchar, CaptureTimestampUtc bigint, UploadStatus varchar, UploadError varchar, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalImageType(Id varchar primary key not null, ImageryTypeId varchar not null, Name varchar, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalImagery(Id varchar primary key not null, WorkspaceId varchar, DatasetId varchar, CollectionId varchar, ImageryTypeId varchar, ImageryName varchar, StartDepth float, EndDepth float, X float, Y float, Z float, AttributeValues varchar, LabelValues varchar, ImageryDateUtc bigint, UploadStatus varchar, UploadError varchar, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalImageryType(Id varchar primary key not null, DatasetId varchar not null, Name varchar, GeometryType varchar, ContentType varchar, UserId varchar not null)");
			connection.Execute("CREATE TABLE LocalWorkspace(Id varchar primary key not null, Name varchar, Readonly integer, UserId varchar not null)");
			// Index names follow the Table_Column pattern, which AddRefImageryId and
			// Migration02ImageFields also use.
			connection.Execute("CREATE INDEX LocalAttributeDefinition_ImageryTypeId on LocalAttributeDefinition(ImageryTypeId)");
			connection.Execute("CREATE INDEX LocalAttributeType_AttributeDefinitionId on LocalAttributeType(AttributeDefinitionId)");

			connection.Execute("CREATE INDEX LocalFeature_FeatureTypeId on LocalFeature(FeatureTypeId)");
			connection.Execute("CREATE INDEX LocalFeature_ImageTypeId on LocalFeature(ImageTypeId)");
			connection.Execute("CREATE INDEX LocalFeature_ImageryId on LocalFeature(ImageryId)");
			connection.Execute("CREATE INDEX LocalFeature_RefImageryId on LocalFeature(RefImageryId)");

			connection.Execute("CREATE INDEX LocalImage_ImageTypeId on LocalImage(ImageTypeId)");
			connection.Execute("CREATE INDEX LocalImage_ImageryId on LocalImage(ImageryId)");
			connection.Execute("CREATE INDEX LocalImagery_CollectionId on LocalImagery(CollectionId)");
			connection.Execute("CREATE INDEX LocalImagery_DatasetId on LocalImagery(DatasetId)");
			connection.Execute("CREATE INDEX LocalImagery_ImageryTypeId on LocalImagery(ImageryTypeId)");
			connection.Execute("CREATE INDEX LocalImagery_WorkspaceId on LocalImagery(WorkspaceId)");
		}

		/// <summary>
		/// A mobile database is recognised only by the presence of the CollectionTarget table.
		/// </summary>
		private static bool IsMobile(SQLiteConnection connection)
		{
			return connection.TableExists("CollectionTarget");
		}

		/// <summary>
		/// The common schema is recognised only by LocalCollection, and the other common tables are
		/// not checked.
		/// </summary>
		private static bool IsCommonSchema(SQLiteConnection connection)
		{
			return connection.TableExists("LocalCollection");
		}

		/// <summary>
		/// Table and column names come from nameof, so renaming the entity class or property
		/// changes this SQL with it.
		/// </summary>
		private static void AddRefImageryId(SQLiteConnection connection)
		{
			if (!connection.ColumnExists("LocalFeature", nameof(LocalFeature.RefImageryId)))
			{
				// SQLite rejects ADD COLUMN ... NOT NULL unless the default is non-null, so
				// DEFAULT '' is required, and existing features take the empty string.
				connection.Execute($"ALTER TABLE {nameof(LocalFeature)} ADD COLUMN {nameof(LocalFeature.RefImageryId)} varchar not null DEFAULT ''");
				// Creating the index in the same step gives an upgraded database the same
				// LocalFeature_RefImageryId index that a new one gets.
				connection.Execute($" CREATE INDEX {nameof(LocalFeature)}_{nameof(LocalFeature.RefImageryId)} on {nameof(LocalFeature)}({nameof(LocalFeature.RefImageryId)})");
			}
		}

		private static void AddCollectionAttributes(SQLiteConnection connection)
		{
			if (!connection.ColumnExists("LocalCollection", nameof(LocalCollection.AttributeValues)))
			{
				// AttributeValues is nullable, so a plain ADD COLUMN is enough and existing
				// collections read null.
				connection.Execute($"ALTER TABLE {nameof(LocalCollection)} ADD COLUMN {nameof(LocalCollection.AttributeValues)} varchar");
			}
		}
		#region MobileToCommon
		/// <summary>
		/// Moves run from workspaces down to snapshot records, and each one inserts its rows before
		/// dropping its source table. A source Id that already exists in the target table breaks
		/// its primary key, and the insert throws.
		/// </summary>
		private static void UpdateMobileToCommon(SQLiteConnection connection)
		{
			MoveWorkspaceTargetCommand(connection);

			MoveDatasetTargetCommand(connection);

			MoveImageryTypeTargetCommand(connection);

			MoveImageTypeTargetCommand(connection);

			MoveCollectionTargetCommand(connection);

			MoveSnapshotRecordCommand(connection);
		}

		private static void MoveWorkspaceTargetCommand(SQLiteConnection connection)
		{
			// Columns have the same names on both sides, so the copy is a direct select.
			connection.Execute($"INSERT INTO {nameof(LocalWorkspace)} (Id, Name, Readonly, UserId) SELECT Id, Name, Readonly, UserId FROM WorkspaceTarget");
			connection.Execute($"DROP TABLE WorkspaceTarget");
		}

		private static void MoveDatasetTargetCommand(SQLiteConnection connection)
		{
			// Mobile ids such as WorkspaceTargetId are copied unchanged into the common id
			// columns, so links between moved rows still match.
			connection.Execute($"INSERT INTO {nameof(LocalDataset)} (Id, WorkspaceId, Name, UserId) SELECT Id, WorkspaceTargetId, Name, UserId FROM DatasetTarget");
			connection.Execute($"DROP TABLE DatasetTarget");
		}

		private static void MoveImageryTypeTargetCommand(SQLiteConnection connection)
		{
			// ImageryTypeTarget has DefinitionId. Not used here so not migrated
			connection.Execute($"INSERT INTO {nameof(LocalImageryType)} (Id, DatasetId, Name, GeometryType, ContentType, UserId) SELECT Id, DatasetTargetId, Name, GeometryType, ContentType, UserId FROM ImageryTypeTarget");
			connection.Execute($"DROP TABLE ImageryTypeTarget");
		}

		private static void MoveImageTypeTargetCommand(SQLiteConnection connection)
		{
			// ImageTypeTarget has DefinitionId. Not used here so not migrated
			connection.Execute($"INSERT INTO {nameof(LocalImageType)} (Id, ImageryTypeId, Name, UserId) SELECT Id, ImageryTypeTargetId, Name, UserId FROM ImageTypeTarget");
			connection.Execute($"DROP TABLE ImageTypeTarget");
		}

		private static void MoveCollectionTargetCommand(SQLiteConnection connection)
		{
			// LabelValues added in common schema (not mobile), does not migrate
			connection.Execute($"INSERT INTO {nameof(LocalCollection)} (Id, DatasetId, Name, UserId) SELECT Id, DatasetTargetId, Name, UserId FROM CollectionTarget");
			// After this drop, IsMobile returns false for the database.
			connection.Execute($"DROP TABLE CollectionTarget");
		}

		/// <summary>
		/// Each SnapshotRecord becomes two rows with the same Id: a LocalImagery, and a LocalImage
		/// whose ImageryId points back to it. For example, record A yields imagery A and image A
		/// with ImageryId A and SensorType 'RGB'. SyncStatus and SyncError fill the upload columns
		/// of both rows.
		/// </summary>
		private static void MoveSnapshotRecordCommand(SQLiteConnection connection)
		{
			// AttributeValues, LabelValues added in common schema (not mobile), does not migrate
			connection.Execute($"INSERT INTO {nameof(LocalImagery)} (Id, WorkspaceId, DatasetId, CollectionId, ImageryTypeId, ImageryName, StartDepth, EndDepth, X, Y, Z, ImageryDateUtc, UploadStatus, UploadError, UserId)" +
				@"
 SELECT Id, WorkspaceTargetId, DatasetTargetId, CollectionTargetId, ImageryTypeTargetId, ImageryName, StartDepth, EndDepth, X, Y, Z, CaptureTimestampUtc, SyncStatus, SyncError, UserId
 FROM SnapshotRecord");
			// ImageTypeTargetId -> ImageTypeId as we are using the Targets id here, in common framework we use the Source ids
			connection.Execute($"INSERT INTO {nameof(LocalImage)}(Id, ImageryId, ImageTypeId, Filename, ThumbnailFilename, MimeType, SensorType, CaptureTimestampUtc, UploadStatus, UploadError, UserId)" +
				@"
 SELECT Id, Id as ImageryId, ImageTypeTargetId,Filename, ThumbnailFilename, MimeType, 'RGB' as SensorType, CaptureTimestampUtc, SyncStatus, SyncError, UserId
 FROM SnapshotRecord");
			// Note no migration of "NotIdentified" (placeholder) rows. 
			// Note no migration of feature data to new format, will require new capture anyway to resolve correctly

			connection.Execute($"DROP TABLE SnapshotRecord");
			// SnapshotData has no copy step of its own and is simply dropped.
			connection.Execute($"DROP TABLE SnapshotData");
		}
		#endregion
  }
}
