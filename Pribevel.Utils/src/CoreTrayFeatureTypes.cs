using System;

namespace Pribevel.Utils
{
    /// <summary>
    /// Feature type ids of the core tray features, as seeded by the store's feature type
    /// migration: the boundary that crops the image and the core rows inside it.
    /// </summary>
    public static class CoreTrayFeatureTypes
    {
        public static readonly Guid CoreCropImage = new Guid("13f76a2a-e896-4535-8fb8-fc344e93ab3a");

        public static readonly Guid CoreCropRow = new Guid("1809e803-dd9b-4087-a271-3331a2f5999c");
    }
}
