using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalImageryType; mobile databases fill it from ImageryTypeTarget,
    /// copying DatasetTargetId into the required DatasetId.
    /// </summary>
    internal class LocalImageryType : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull]
        public string DatasetId { get; set; }

        public string Name { get; set; }

        public string GeometryType { get; set; }

        public string ContentType { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
