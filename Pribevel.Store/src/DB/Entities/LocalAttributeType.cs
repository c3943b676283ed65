using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalAttributeType, whose AttributeDefinitionId column is indexed;
    /// InitialMigration creates the matching columns and the
    /// LocalAttributeType_AttributeDefinitionId index.
    /// </summary>
    internal class LocalAttributeType : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string AttributeDefinitionId { get; set; }

        [NotNull]
        public string Name { get; set; }

        [NotNull]
        public string DataType { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
