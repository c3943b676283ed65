namespace Pribevel.Store.Mapping
{
    public enum MergeStrategies
    {
        OverwriteTarget,
        PreferTarget,

        /// <summary>
        /// Update the stored record, or insert it when missing: the same rule as OverwriteTarget.
        /// </summary>
        Upsert = OverwriteTarget,

        /// <summary>
        /// Keep what the stored record already holds: the same rule as PreferTarget.
        /// </summary>
        NoOverwrite = PreferTarget
    }
}
