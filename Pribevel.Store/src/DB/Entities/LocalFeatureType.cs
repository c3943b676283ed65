using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalFeatureType, a table created only by Migration04FeatureTypes, which
    /// also seeds it with three rows whose Shape comes from SupportedFeatureShapes.
    /// </summary>
    internal class LocalFeatureType : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull, Indexed]
        public string FeatureTypeId { get; set; }

        [NotNull]
        public string DefinitionName { get; set; }

        [NotNull]
        public string FeatureName { get; set; }

        [NotNull]
        public string Shape { get; set; }

        [NotNull]
        public string Colour { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
