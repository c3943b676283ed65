/*
 * Copies the source imagery type's dataset, name and user onto the target, overwriting all three.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    class PreferTargetImageryTypeMergeStrategy : IImageryTypeMergeStrategy
    {
        public void Merge(LocalImageryType source, LocalImageryType target)
        {
            target.DatasetId = source.DatasetId;
            target.Name = source.Name;
            target.UserId = source.UserId;
        }
    }
}
