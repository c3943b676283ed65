/*
 * sqlite-net row for the LocalAttributeDefinition table, matching the columns and the
 * ImageryTypeId index that InitialMigration creates.
 */
using SQLite;

namespace Pribevel.Store.DB.Entities
{
    public class LocalAttributeDefinition : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string ImageryTypeId { get; set; }

        [NotNull]
        public string Name { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
