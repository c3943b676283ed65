using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalFeature. Every column is required, and the four id columns besides
    /// Id are indexed.
    /// </summary>
    internal class LocalFeature : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull, Indexed]
        public string ImageryId { get; set; }

        [NotNull, Indexed]
        public string FeatureTypeId { get; set; }

        [NotNull, Indexed]
        public string ImageTypeId { get; set; }

        /// <summary>
        /// The empty-string default matches the DEFAULT '' that AddRefImageryId gives older rows,
        /// so a new row never breaks the not null rule.
        /// </summary>
        [NotNull, Indexed]
        public string RefImageryId { get; set; } = "";

        [NotNull]
        public string PointsJson { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
