/*
 * Reads and writes a collection's maximum depth, stored as a double attribute under the
 * collection-settings definition and the max-depth attribute type. The collection setter creates
 * the attribute container when it is absent, then delegates to the LocalAttributes overload.
 */
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Util
{
    public static class StoreModelExtensions
    {
        public static double? GetMaxDepth(this LocalCollectionModel collection)
        {
            // A null collection yields null instead of a depth.
            if (collection == null)
            {
                return null;;
            }
            return collection.AttributeValues.GetDoubleAttribute(
                CollectionAttributeTypes.CollectionSettingsDefinition,
                CollectionAttributeTypes.MaxDepthType);
        }

        public static void SetMaxDepth(this LocalCollectionModel collection, double? value)
        {
            // An empty LocalAttributes is created here so a fresh collection can take its first
            // attribute.
            if (collection.AttributeValues == null)
            {
                collection.AttributeValues = new LocalAttributes();
            }
            SetMaxDepth(collection.AttributeValues, value);
        }

        public static void SetMaxDepth(this LocalAttributes attributes, double? value)
        {
            attributes.AddAttribute(
                CollectionAttributeTypes.CollectionSettingsDefinition,
                CollectionAttributeTypes.MaxDepthType,
                value);
        }
    }
}
