/*
 * Converts mapping metadata between the typed MappingMetadata model, the key/value entries of
 * LocalImageMetaDataValues, and a web form. Reading parses each key on its own, with empty text,
 * zero or an empty list as defaults. Writing adds one entry per property. Both web methods drop
 * everything except the feature types and reduce them to a map from name to colour. The string
 * overload serializes that map, while the values overload reads the stored entries first and
 * returns the dictionary itself.
 */
using static Pribevel.Store.Models.LocalImageMetaData;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pribevel.Store.Metadata
{
    public class MappingMetadataSerializer : IMetadataSerializer<MappingMetadata>
    {
        public static MappingMetadataSerializer Current { get; private set; } = new MappingMetadataSerializer();

        public string DefinitionKey => "mapping";

        /// <summary>
        /// A null values gives null. Otherwise a missing key becomes empty text, 0 for Rows and
        /// Columns, or an empty feature list, and text that does not parse gets the same default;
        /// for example, a stored Rows of "x" gives 0.
        /// </summary>
        public Task<MappingMetadata> FromMetadataValuesAsync(LocalImageMetaDataValues values)
        {
            MappingMetadata metadata;

            metadata = values == null ? null : new MappingMetadata
            {
                ImageType = values.Values.SafeGet("ImageType", () => string.Empty)?.ToString() ?? string.Empty,
                Rows = int.TryParse(values.Values.SafeGet("Rows", () => 0)?.ToString(), out var rows) ? rows : 0,
                Columns = int.TryParse(values.Values.SafeGet("Columns", () => 0)?.ToString(), out var columns) ? columns : 0,
                Name = values.Values.SafeGet("Name", () => string.Empty)?.ToString() ?? string.Empty,
                FeatureTypes = JsonHelper.TryDeserialize<List<MappingMetadata.FeatureType>>(values.Values.SafeGet("FeatureTypes", () => string.Empty)?.ToString(), () => new List<MappingMetadata.FeatureType>())
            };

            return Task.FromResult(metadata);
        }

        public Task<LocalImageMetaDataValues> ToMetaDataValueAsync(MappingMetadata metadata)
        {
            var values = new LocalImageMetaDataValues();
            if (metadata != null)
            {
                values.Values.AddIfNotExists("ImageType", metadata.ImageType);
                values.Values.AddIfNotExists("Rows", metadata.Rows);
                values.Values.AddIfNotExists("Columns", metadata.Columns);
                values.Values.AddIfNotExists("Name", metadata.Name);
                values.Values.AddIfNotExists("FeatureTypes", metadata.FeatureTypes);
            }

            return Task.FromResult(values);
        }

        /// <summary>
        /// Only the feature types survive, as a map keyed by feature name. For example, a feature
        /// named Rock with colour #f00 becomes the entry Rock: #f00. Rows, Columns, Name and
        /// ImageType are dropped, and metadata must be non-null.
        /// </summary>
        public Task<string> SerializeToWebAsync(MappingMetadata metadata)
        {
            var remapped = new Dictionary<string, string>();
            foreach (var f in metadata.FeatureTypes)
            {
                remapped.AddIfNotExists(f.Name, f.Colour);
            }
            
            return Task.FromResult(JsonHelper.TrySerialize(remapped));
        }

        /// <summary>
        /// Returns the dictionary itself rather than text. values must be non-null, because a null
        /// gives null metadata whose FeatureTypes the loop then reads.
        /// </summary>
        public async Task<object> SerializeToWebAsync(LocalImageMetaDataValues values)
        {
            var metadata = await FromMetadataValuesAsync(values);

            var remapped = new Dictionary<string, string>();
            foreach(var f in metadata.FeatureTypes)
            {
                remapped.AddIfNotExists(f.Name, f.Colour);
            }

            return remapped;
        }
    }
}
