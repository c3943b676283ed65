/*
 * Copies an imagery type's dataset, name, geometry type, content type and user from source to
 * target unconditionally, so nulls in the source overwrite the target's values.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal class DefaultImageryTypeMergeStrategy : IImageryTypeMergeStrategy
    {
        public void Merge(LocalImageryType source, LocalImageryType target)
        {
            target.DatasetId = source.DatasetId;
            target.Name = source.Name;
            target.GeometryType = source.GeometryType;
            target.ContentType = source.ContentType;
            target.UserId = source.UserId;
        }
    }
}
