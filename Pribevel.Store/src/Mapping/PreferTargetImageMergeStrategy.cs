/*
 * Merges one LocalImage into another. Every scalar column is copied from source onto target. The
 * metadata JSON of both sides is combined so that target's values win where keys clash and source
 * only fills the gaps.
 */
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;

namespace Pribevel.Store.Mapping
{
    class PreferTargetImageMergeStrategy : IImageMergeStrategy
    {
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
            // Each side's JSON is deserialized with a factory for an empty LocalImageMetaData as
            // fallback, and the merged result is serialized back onto target.
            target.MetaDataValues = Merge(
                    JsonHelper.TryDeserialize(source.MetaDataValues, () => new LocalImageMetaData()),
                    JsonHelper.TryDeserialize(target.MetaDataValues, () => new LocalImageMetaData())
                    );
        }

        private static string Merge(LocalImageMetaData source, LocalImageMetaData target)
        {
            foreach (var sourceDefinition in source.Definitions)
            {
                // Definitions both sides share are merged value by value through AddIfNotExists; a
                // definition that only the source has is added whole.
                if (target.Definitions.TryGetValue(sourceDefinition.Key,out var targetDefinition))
                {
                    foreach (var sourceValue in sourceDefinition.Value.Values)
                    {
                        targetDefinition.Values.AddIfNotExists(sourceValue.Key,sourceValue.Value);
                    }
                }
                else
                {
                    target.Definitions.Add(sourceDefinition.Key, sourceDefinition.Value);
                }
            }

            return JsonHelper.TrySerialize(target);
        }
    }
}
