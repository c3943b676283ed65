using SQLite;
using System;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalImagery. Its four indexed id columns place a record under a
    /// workspace, dataset, collection and imagery type, and only UserId is required.
    /// </summary>
    internal class LocalImagery : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string WorkspaceId { get; set; }

        [Indexed]
        public string DatasetId { get; set; }

        [Indexed]
        public string CollectionId { get; set; }

        [Indexed]
        public string ImageryTypeId { get; set; }

        public string ImageryName { get; set; }

        /// <summary>
        /// Depths and X, Y, Z are all nullable; for mobile rows they are copied unchanged from
        /// SnapshotRecord.
        /// </summary>
        public double? StartDepth { get; set; }

        public double? EndDepth { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public string AttributeValues { get; set; }

        public string LabelValues { get; set; }

        /// <summary>
        /// The migrations declare this column as bigint; for mobile rows it is filled from
        /// SnapshotRecord's CaptureTimestampUtc.
        /// </summary>
        public DateTimeOffset? ImageryDateUtc { get; set; }

        public string UploadStatus { get; set; }

        public string UploadError { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
