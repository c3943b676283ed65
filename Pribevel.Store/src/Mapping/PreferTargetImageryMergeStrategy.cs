/*
 * Merges one LocalImagery into another. Identity, dataset, depths, name, date, upload state and X,
 * Y and Z are copied from source. The attribute JSON of both sides is combined, keeping target's
 * values where keys clash.
 */
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Models;
using Pribevel.Utils.Helpers;

namespace Pribevel.Store.Mapping
{
    class PreferTargetImageryMergeStrategy : IImageryMergeStrategy
    {
        public void Merge(LocalImagery source, LocalImagery target)
        {
            target.CollectionId = source.CollectionId;
            target.DatasetId = source.DatasetId;
            target.EndDepth = source.EndDepth;
            target.ImageryDateUtc = source.ImageryDateUtc;
            target.ImageryName = source.ImageryName;
            target.ImageryTypeId = source.ImageryTypeId;
            target.StartDepth = source.StartDepth;
            target.UploadError = source.UploadError;
            target.UploadStatus = source.UploadStatus;
            target.UserId = source.UserId;
            target.WorkspaceId = source.WorkspaceId;
            target.X = source.X;
            target.Y = source.Y;
            target.Z = source.Z;

            target.AttributeValues = Merge(
                DeserializeAttributes(source.AttributeValues),
                DeserializeAttributes(target.AttributeValues)
                );
        }

        private static LocalAttributes DeserializeAttributes(string attributeValues)
        {
            // The factory supplies an empty LocalAttributes as the fallback for text that does not
            // deserialize.
            return JsonHelper.TryDeserialize(attributeValues, () => new LocalAttributes());
        }

        private static string Merge(LocalAttributes source, LocalAttributes target)
        {
            foreach (var sourceDefinition in source.Definitions)
            {
                if (target.Definitions.TryGetValue(sourceDefinition.Key,out var targetDefinition))
                {
                    foreach (var sourceAttribute in sourceDefinition.Value.Values)
                    {
                        // Example: source {A: {k1: 1, k2: 2}, B: {k3: 3}} and target {A: {k1: 9}}
                        // merge into {A: {k1: 9, k2: 2}, B: {k3: 3}}; source's k1 is dropped
                        // because target already has k1.
                        if (!targetDefinition.Values.ContainsKey(sourceAttribute.Key))
                        {
                            targetDefinition.Values.Add(sourceAttribute.Key,sourceAttribute.Value);
                        }
                    }
                }
                else
                {
                    target.Definitions.Add(sourceDefinition.Key, sourceDefinition.Value);
                }
            }

            // The merged target object, not the source, is serialized and stored back on the
            // entity.
            return JsonHelper.TrySerialize(target);
        }
    }
}
