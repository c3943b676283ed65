/*
 * Declares a void merge from a source LocalImage into a target LocalImage.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal interface IImageMergeStrategy
    {
        void Merge(LocalImage source, LocalImage target);
    }
}
