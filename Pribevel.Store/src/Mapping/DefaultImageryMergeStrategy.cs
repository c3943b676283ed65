/*
 * Overwrites a stored imagery record with another record's values field by field, including its
 * labels, attributes, date, depth range and X, Y, Z position. The imagery factory picks this
 * strategy for any value other than PreferTarget.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal class DefaultImageryMergeStrategy : IImageryMergeStrategy
    {
        /// <summary>
        /// No field is compared first, so afterwards the target always equals the source on these
        /// sixteen fields, null and zero values included.
        /// </summary>
        public void Merge(LocalImagery source, LocalImagery target)
        {
            target.AttributeValues = source.AttributeValues;
            target.CollectionId = source.CollectionId;
            target.DatasetId = source.DatasetId;
            target.EndDepth = source.EndDepth;
            target.ImageryDateUtc = source.ImageryDateUtc;
            target.ImageryName = source.ImageryName;
            target.ImageryTypeId = source.ImageryTypeId;
            target.LabelValues = source.LabelValues;
            target.StartDepth = source.StartDepth;
            target.UploadError = source.UploadError;
            target.UploadStatus = source.UploadStatus;
            target.UserId = source.UserId;
            target.WorkspaceId = source.WorkspaceId;
            target.X = source.X;
            target.Y = source.Y;
            target.Z = source.Z;
        }
    }
}
