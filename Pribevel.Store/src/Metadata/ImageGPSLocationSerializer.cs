/*
 * Converts an image's GPS position between ImageGPSLocationMetadata and the
 * LocalImageMetaDataValues store, using the capitalized property names as keys, and also produces
 * web output. Coordinates default to 0 when missing or unparseable, while the heading stays null.
 * The values-based web method goes through FromMetadataValuesAsync and a JSON round trip, so its
 * output carries the same defaults as the typed form.
 */
using static Pribevel.Store.Models.LocalImageMetaData;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;

namespace Pribevel.Store.Metadata
{
    public class ImageGPSLocationSerializer : IMetadataSerializer<ImageGPSLocationMetadata>
    {
        public string DefinitionKey => "ImageLocation";

        public static ImageGPSLocationSerializer Current { get; private set; } = new ImageGPSLocationSerializer();

        private readonly LowercaseContractResolver _lowercaseContractResolver = new LowercaseContractResolver();
        private readonly DefaultContractResolver _camelCaseContractResolver = new DefaultContractResolver();

        private readonly JsonSerializerSettings _jsonSerializerSettings;
        public ImageGPSLocationSerializer()
        {
            // DefaultContractResolver keeps property names as declared, so JSON written with these
            // settings uses Latitude, Longitude, Altitude and HeadingMagneticNorth.
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = _camelCaseContractResolver
            };
        }

        /// <summary>
        /// Each coordinate is parsed from its string form; "abc" or a missing key gives 0, so a
        /// real position of 0,0 looks the same as missing data.
        /// </summary>
        public Task<ImageGPSLocationMetadata> FromMetadataValuesAsync(LocalImageMetaDataValues values)
        {
            ImageGPSLocationMetadata metadata = values == null ? null : new ImageGPSLocationMetadata
            {
                Latitude = double.TryParse(values.Values.SafeGet("Latitude", () => 0)?.ToString(), out var lat) ? lat : 0,
                Longitude = double.TryParse(values.Values.SafeGet("Longitude", () => 0)?.ToString(), out var lng) ? lng : 0,
                Altitude = double.TryParse(values.Values.SafeGet("Altitude", () => 0)?.ToString(), out var alt) ? alt : 0,
                HeadingMagneticNorth = GetNullableDouble(values, "HeadingMagneticNorth"),
            };

            return Task.FromResult(metadata);
        }

        /// <summary>
        /// A missing key, a stored null and unparseable text such as "north" all return null;
        /// "12.5" returns 12.5.
        /// </summary>
        private double? GetNullableDouble(LocalImageMetaDataValues values, string key)
        {
            if (values.Values.ContainsKey(key))
            {
                if (values.Values[key] == null)
                {
                    return null;
                }

                if (double.TryParse(values.Values.SafeGet(key, () => null)?.ToString(), out var val))
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new values object, which is empty for null metadata; coordinates are always
        /// written, and a null heading is passed in as null.
        /// </summary>
        public Task<LocalImageMetaDataValues> ToMetaDataValueAsync(ImageGPSLocationMetadata metadata)
        {
            LocalImageMetaDataValues values = new LocalImageMetaDataValues();
            if (metadata != null)
            {
                values.Values.AddIfNotExists("Latitude", metadata.Latitude);
                values.Values.AddIfNotExists("Longitude", metadata.Longitude);
                values.Values.AddIfNotExists("Altitude", metadata.Altitude);
                values.Values.AddIfNotExists("HeadingMagneticNorth", metadata.HeadingMagneticNorth);

            }

            return Task.FromResult(values);
        }

        /// <summary>
        /// Serializes with JsonHelper's own settings, not _jsonSerializerSettings.
        /// </summary>
        public Task<string> SerializeToWebAsync(ImageGPSLocationMetadata metadata)
        {
            return Task.FromResult(JsonHelper.TrySerialize(metadata));
        }

        /// <summary>
        /// Normalizes stored values. For example, { "Latitude": "47.5" } comes out with Latitude as
        /// the number 47.5, Longitude and Altitude as 0 and HeadingMagneticNorth as null, and that
        /// JSON is then read back as an untyped object.
        /// </summary>
        public async Task<object> SerializeToWebAsync(LocalImageMetaDataValues values)
        {
            var metadata = await FromMetadataValuesAsync(values);

            var json = JsonHelper.TrySerialize(metadata, _jsonSerializerSettings);

            return JsonHelper.TryDeserialize<object>(json, () => null);
        }
    }
}
