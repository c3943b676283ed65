using SQLite;
using System;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalImage, holding an image's file names, mime type, capture time and
    /// upload state. InitialMigration creates the base columns, and Migration02ImageFields adds
    /// ParentId with its index and MetaDataValues.
    /// </summary>
    internal class LocalImage : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string ImageryId { get; set; }

        [Indexed]
        public string ImageTypeId { get; set; }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType { get; set; }

        public string SensorType { get; set; } = "RGB"; // default, to handle migration default better

        /// <summary>
        /// The migrations store this in a bigint column.
        /// </summary>
        public DateTimeOffset CaptureTimestampUtc { get; set; }

        public string UploadStatus { get; set; }

        public string UploadError { get; set; }

        [NotNull]
        public string UserId { get; set; }

        /// <summary>
        /// Nullable in the table, so images that existed before Migration02ImageFields have no
        /// parent.
        /// </summary>
        [Indexed]
        public string ParentId { get; set; }

        public string MetaDataValues { get; set; }
    }
}
