using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalSurveyStation, the table that Migration03SurveyStations adds.
    /// </summary>
    internal class LocalSurveyStation : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull]
        public string WorkspaceId { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// X, Y and Z are non-nullable doubles here, unlike the nullable coordinates on
        /// LocalImagery.
        /// </summary>
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
