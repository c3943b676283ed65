/*
 * Declares a void merge from a source LocalImagery into a target LocalImagery.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal interface IImageryMergeStrategy
    {
        void Merge(LocalImagery source, LocalImagery target);
    }
}
