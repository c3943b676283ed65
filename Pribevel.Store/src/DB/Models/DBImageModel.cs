/*
 * Flat read model that holds one imagery row and one image row together. It mirrors the columns of
 * LocalImagery and LocalImage, but uses Guid ids, enum upload states and typed dates.
 */
using System;

namespace Pribevel.Store.DB.Models
{
	/// <summary>
	/// Imagery and image fields from the database
	/// </summary>
	internal class DBImageModel
	{
		/// <summary>
		/// ImageId and ImageryId are separate values; for rows moved from mobile databases they are
		/// equal.
		/// </summary>
		public Guid ImageId { get; set; }

		public Guid ImageryId { get; set; }

		public Guid WorkspaceId { get; set; }

		public Guid DatasetId { get; set; }

		public Guid ImageryTypeId { get; set; }

		public Guid CollectionId { get; set; }

		public string ImageryName { get; set; }

		public double? StartDepth { get; set; }

		public double? EndDepth { get; set; }

		public double? X { get; set; }

		public double? Y { get; set; }

		public double? Z { get; set; }

		public string AttributeValues { get; set; }

		public string LabelValues { get; set; }

		/// <summary>
		/// Imagery and image each keep their own upload fields: ImageryUploadStatus and
		/// ImageryUploadError here, UploadStatus and UploadError further down.
		/// </summary>
		public Store.Models.ImageUploadingStatus ImageryUploadStatus { get; set; }

		public Store.Models.ImageUploadingError ImageryUploadError { get; set; }

		/// <summary>
		/// A nullable DateTime, whereas CaptureTimestampUtc below stays a DateTimeOffset, as it is
		/// in LocalImage.
		/// </summary>
		public DateTime? ImageryDateUtc { get; set; }

		public Guid ImageTypeId { get; set; }

		public string Filename { get; set; }

		public string ThumbnailFilename { get; set; }

		public string MimeType { get; set; }

		public string SensorType { get; set; } = "RGB"; // default to handle db migration default better

		public DateTimeOffset CaptureTimestampUtc { get; set; }

		public Store.Models.ImageUploadingStatus UploadStatus { get; set; }

		public Store.Models.ImageUploadingError UploadError { get; set; }

		/// <summary>
		/// Nullable to match the nullable ParentId column that Migration02ImageFields adds.
		/// </summary>
		public Guid? ParentId { get; set; }

		public string MetaDataValues { get; set; }
	}
}
