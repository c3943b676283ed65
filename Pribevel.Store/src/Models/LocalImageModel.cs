/*
 * Local record of one image file within an imagery item. It holds the file and thumbnail names,
 * MIME type, a sensor type that defaults to "RGB", metadata, capture time, upload state and an
 * optional parent image Id.
 */
using System;
using Pribevel.Utils;
using Pribevel.Sync;


namespace Pribevel.Store.Models
{
    public class LocalImageModel : IDeepCopy<LocalImageModel>
    {
        public Guid ImageId { get; set; }

        public LocalImageryModel Imagery { get; set; }

        public Guid ImageTypeId { get; set; }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType { get; set; }

        public string SensorType { get; set; } = "RGB";

        public LocalImageMetaData MetaDataValues { get; set; } = new LocalImageMetaData();

        public DateTimeOffset CaptureTimestampUtc { get; set; }

        public ImageUploadingStatus UploadStatus { get; set; }

        public ImageUploadingError UploadError { get; set; }

        /// <summary>
        /// The internal setter means only code in this assembly can assign a parent.
        /// </summary>
        public Guid? ParentId { get; internal set; }

        /// <summary>
        /// The owning imagery is deep-copied, and a null imagery stays null; metadata is
        /// deep-copied, and null metadata becomes an empty instance, so copies never share mutable
        /// state with the source.
        /// </summary>
        public LocalImageModel DeepCopy() => new LocalImageModel
        {
            ImageId = ImageId,
            Imagery = Imagery?.DeepCopy(),
            ImageTypeId = ImageTypeId,
            Filename = Filename,
            ThumbnailFilename = ThumbnailFilename,
            MimeType = MimeType,
            SensorType = SensorType,
            CaptureTimestampUtc = CaptureTimestampUtc,
            UploadStatus = UploadStatus,
            UploadError = UploadError,
            ParentId = ParentId,
            MetaDataValues = MetaDataValues?.DeepCopy() ?? new LocalImageMetaData()
        };
    }
}
