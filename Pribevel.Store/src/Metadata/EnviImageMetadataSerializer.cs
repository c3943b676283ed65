/*
 * Converts ENVI header fields between three forms: the typed EnviImageMetadata, the
 * LocalImageMetaDataValues key/value store, and a web form in which every field is a string.
 * Reading from the store parses integer fields leniently and reads the wavelength list as JSON.
 * Writing copies each property under the same lowercase key. Both web methods emit the same keys
 * and render wavelengths as a comma-joined list inside braces.
 */
using static Pribevel.Store.Models.LocalImageMetaData;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pribevel.Store.Metadata
{
    public class EnviImageMetadataSerializer : IMetadataSerializer<EnviImageMetadata>
    {
        public string DefinitionKey => "ENVI";

        public static EnviImageMetadataSerializer Current { get; private set; } = new EnviImageMetadataSerializer();

        public Task<EnviImageMetadata> FromMetadataValuesAsync(LocalImageMetaDataValues values)
        {
            // A null input gives a null result, not an empty object. Each key is looked up with a
            // null fallback, so a missing key and a stored null both give a null property.
            // Wavelength falls back to an empty string instead, and then to an empty array when
            // that text does not parse as JSON.
            EnviImageMetadata metadata = values == null ? null : new EnviImageMetadata
            {
                Samples = NullableInt(values.Values.SafeGet("samples", () => null)),
                Bands = NullableInt(values.Values.SafeGet("bands", () => null)),
                Lines = NullableInt(values.Values.SafeGet("lines", () => null)),
                ByteOrder = NullableInt(values.Values.SafeGet("byte order", () => null)),
                DataType = NullableInt(values.Values.SafeGet("data type", () => null)),
                FileType = values.Values.SafeGet("file type", () => null)?.ToString(),
                HeaderOffset = NullableInt(values.Values.SafeGet("header offset", () => null)),
                Interleave = values.Values.SafeGet("interleave", () => null)?.ToString(),
                WavelengthUnits = values.Values.SafeGet("wavelength units", () => null)?.ToString(),
                Wavelength = JsonHelper.TryDeserialize<double[]>(values.Values.SafeGet("wavelength", () => "").ToString(), () => new double[] { })
            };

            return Task.FromResult(metadata);
        }

        /// <summary>
        /// Parses the value's string form, so a stored int 3, the string "3" and a boxed long 3 all
        /// give 3, while null, "", "3.5" and "abc" all give null.
        /// </summary>
        private static int? NullableInt(object val)
        {
            if (int.TryParse(val?.ToString(), out int integer))
            {
                return integer;
            }
            return null;
        }

        /// <summary>
        /// Returns a new values object, which is empty when metadata is null. Keys match those read
        /// by FromMetadataValuesAsync; null properties are still passed in, and the wavelength
        /// array is stored as the array itself.
        /// </summary>
        public Task<LocalImageMetaDataValues> ToMetaDataValueAsync(EnviImageMetadata metadata)
        {
            LocalImageMetaDataValues values = new LocalImageMetaDataValues();
            if (metadata != null)
            {
                values.Values.AddIfNotExists("samples", metadata.Samples);
                values.Values.AddIfNotExists("bands", metadata.Bands);
                values.Values.AddIfNotExists("lines", metadata.Lines);
                values.Values.AddIfNotExists("byte order", metadata.ByteOrder);
                values.Values.AddIfNotExists("data type", metadata.DataType);
                values.Values.AddIfNotExists("file type", metadata.FileType);
                values.Values.AddIfNotExists("header offset", metadata.HeaderOffset);
                values.Values.AddIfNotExists("interleave", metadata.Interleave);
                values.Values.AddIfNotExists("wavelength units", metadata.WavelengthUnits);
                values.Values.AddIfNotExists("wavelength", metadata.Wavelength);
            }
            return Task.FromResult(values);

        }

        /// <summary>
        /// Builds a dictionary of strings or nulls and serializes it to JSON, while the overload
        /// below returns its dictionary unserialized.
        /// </summary>
        public Task<string> SerializeToWebAsync(EnviImageMetadata metadata)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { "samples", metadata.Samples?.ToString() },
                { "bands", metadata.Bands?.ToString() },
                { "lines", metadata.Lines?.ToString() },
                { "byte order", metadata.ByteOrder?.ToString() },
                { "data type", metadata.DataType?.ToString() },
                { "file type", metadata.FileType?.ToString() },
                { "header offset", metadata.HeaderOffset?.ToString() },
                { "interleave", metadata.Interleave?.ToString() },
                { "wavelength units", metadata.WavelengthUnits?.ToString() },
            };

            // Wavelengths become a single string, not a JSON array: { 400.5, 410 } becomes
            // "{400.5,410}", and an empty array becomes "{}".
            values.Add("wavelength", $"{{{string.Join(",", metadata.Wavelength)}}}");

            return Task.FromResult(JsonHelper.TrySerialize(values));
        }

        /// <summary>
        /// Reads the same keys straight from the stored values and takes each one's string form
        /// without parsing, so a stored "abc" under "bands" passes through unchanged.
        /// </summary>
        public async Task<object> SerializeToWebAsync(LocalImageMetaDataValues values)
        {
            Dictionary<string, object> metadata = new Dictionary<string, object>()
            {
                { "samples", values.Values.SafeGet("samples", () => null)?.ToString() },
                { "bands", values.Values.SafeGet("bands", () => null)?.ToString() },
                { "lines", values.Values.SafeGet("lines", () => null)?.ToString() },
                { "byte order", values.Values.SafeGet("byte order", () => null)?.ToString() },
                { "data type", values.Values.SafeGet("data type", () => null)?.ToString() },
                { "file type", values.Values.SafeGet("file type", () => null)?.ToString() },
                { "header offset", values.Values.SafeGet("header offset", () => null)?.ToString() },
                { "interleave", values.Values.SafeGet("interleave", () => null)?.ToString() },
                { "wavelength units", values.Values.SafeGet("wavelength units", () => null)?.ToString() },
            };

            // Parses the stored wavelength from the JSON text of its string form; a missing key or
            // invalid JSON gives an empty array and therefore "{}".
            double[] wavelength = JsonHelper.TryDeserialize<double[]>(values.Values.SafeGet("wavelength", () => "").ToString(), () => new double[] { });
            metadata.Add("wavelength", $"{{{string.Join(",", wavelength)}}}");

            return metadata;
        }
    }
}
