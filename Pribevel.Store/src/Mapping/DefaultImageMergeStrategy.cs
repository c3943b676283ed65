/*
 * Overwrites a target image's fields with the source's values, giving the plain overwrite
 * behaviour that ImageMergeStrategyFactory returns for any strategy other than PreferTarget.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal class DefaultImageMergeStrategy : IImageMergeStrategy
    {
        /// <summary>
        /// Every field is assigned without a check, so a null or empty source value replaces a set
        /// target value, and a null source or target throws.
        /// </summary>
        public void Merge(LocalImage source, LocalImage target)
        {
            target.ImageryId = source.ImageryId;
            target.ImageTypeId = source.ImageTypeId;
            target.Filename = source.Filename;
            target.ThumbnailFilename = source.ThumbnailFilename;
            target.MimeType = source.MimeType;
            target.SensorType = source.SensorType;
            target.CaptureTimestampUtc = source.CaptureTimestampUtc;
            target.UploadError = source.UploadError;
            target.UploadStatus = source.UploadStatus;
            target.UserId = source.UserId;
            target.ParentId = source.ParentId;
            target.MetaDataValues = source.MetaDataValues;
        }
    }
}
