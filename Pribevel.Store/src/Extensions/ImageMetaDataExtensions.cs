/*
 * Connects LocalImageMetaData, a map from definition key to value sets, with typed metadata
 * through an IMetadataSerializer. Each serializer names the definition it owns through
 * DefinitionKey. For reading, the values under that key are handed to the serializer. For writing,
 * the serializer's output replaces them.
 */
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System.Threading.Tasks;

namespace Pribevel.Store.Extensions
{
    public static class ImageMetaDataExtensions
    {
        public static bool HasMetaData(
            this LocalImageMetaData metaData,
            string definition
        )
        {
            return
                metaData.Definitions.ContainsKey(definition);
        }

        private static LocalImageMetaData.LocalImageMetaDataValues GetLocalImageMetaDataValues(
            this LocalImageMetaData metaData,
            string definition
        )
        {
            // A missing definition gets a new empty value set that is not stored, so deserializing
            // never adds entries to the metadata.
            if (!metaData.Definitions.ContainsKey(definition))
            {
                return new LocalImageMetaData.LocalImageMetaDataValues();
            }
            return metaData.Definitions[definition];
        }

        public static Task<P> DeserializeMetaDataValuesAsync<P>(
            this LocalImageMetaData metaData,
            IMetadataSerializer<P> serializer
        )
        {
            return serializer.FromMetadataValuesAsync(
                metaData.GetLocalImageMetaDataValues(serializer.DefinitionKey)
            );
        }

        public static async Task SerializeMetaDataValuesAsync<P>(
            this LocalImageMetaData metaData,
            IMetadataSerializer<P> serializer,
            P values
        )
        {
            var definitions = metaData.Definitions;
            // Replaces the whole definition entry, so any old value under that key that the
            // serializer does not produce is gone afterwards.
            definitions[serializer.DefinitionKey] = await serializer.ToMetaDataValueAsync(values);
        }

        /// <summary>
        /// A missing definition is not an error.
        /// </summary>
        public static void RemoveMetaDataValues(
            this LocalImageMetaData metaData,
            string definition
        )
        {
            metaData.Definitions.RemoveIfExists(definition);
        }
    }
}
