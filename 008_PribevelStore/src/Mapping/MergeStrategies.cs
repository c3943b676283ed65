namespace Pribevel.Store.Mapping
{
    public enum MergeStrategies
    {
        OverwriteTarget,
        PreferTarget
    }
}
