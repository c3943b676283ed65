/*
 * Three factories map a MergeStrategies value to a merge strategy for imagery types, imagery and
 * images, and each call returns a new instance.
 */
using Pribevel.Store.DB.Entities;

namespace Pribevel.Store.Mapping
{
    internal class ImageryTypeMergeStrategyFactory
    {
        public static IImageryTypeMergeStrategy GetStrategy(MergeStrategies strategy)
        {
            // Only PreferTarget selects the target-preferring class, and every other value,
            // including an undefined enum number, falls to the default overwrite. The cast gives
            // both branches of the conditional a common type, because neither class converts to
            // the other.
            return strategy == MergeStrategies.PreferTarget
                ? new PreferTargetImageryTypeMergeStrategy()
                : (IImageryTypeMergeStrategy)new DefaultImageryTypeMergeStrategy();
        }
    }

    internal static class ImageryMergeStrategyFactory
    {
        public static IImageryMergeStrategy GetStrategy(MergeStrategies strategy)
        {
            return strategy == MergeStrategies.PreferTarget
                ? new PreferTargetImageryMergeStrategy()
                : (IImageryMergeStrategy)new DefaultImageryMergeStrategy();
        }
    }

    internal static class ImageMergeStrategyFactory
    {
        public static IImageMergeStrategy GetStrategy(MergeStrategies strategy)
        {
            return strategy == MergeStrategies.PreferTarget
                ? new PreferTargetImageMergeStrategy()
                : (IImageMergeStrategy)new DefaultImageMergeStrategy();
        }
    }
}
