/*
 * sqlite-net row for LocalCollection, keyed by Id with a required DatasetId.
 */
using SQLite;

namespace Pribevel.Store.DB.Entities
{
    internal class LocalCollection : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull]
        public string DatasetId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The InitialMigration CREATE TABLE omits AttributeValues and AddCollectionAttributes adds
        /// it later; rows moved from mobile databases leave it and LabelValues null.
        /// </summary>
        public string AttributeValues { get; set; }
        public string LabelValues { get; set; }

        public string UploadStatus { get; set; }

        public string UploadError { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
