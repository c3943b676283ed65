/*
 * Declares a void merge from a source LocalImageryType into a target LocalImageryType.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal interface IImageryTypeMergeStrategy
    {
        void Merge(LocalImageryType source, LocalImageryType target);
    }
}
