/*
 * Converts image scale metadata between the typed ImageScaleMetadata model, the key/value entries
 * of LocalImageMetaDataValues, and camel-cased JSON for the web. Reading parses each key on its
 * own and substitutes a default for anything missing or unreadable. Writing adds one entry per
 * property, with References stored as JSON text. The web overload that takes stored values first
 * rebuilds the model through FromMetadataValuesAsync, so it returns the same defaults. A shared
 * instance is exposed as Current.
 */
using static Pribevel.Store.Models.LocalImageMetaData;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;

namespace Pribevel.Store.Metadata
{
    public class ImageScaleMetadataSerializer : IMetadataSerializer<ImageScaleMetadata>
    {
        /// <summary>
        /// Built once in the constructor and passed to every JSON call, so stored References and
        /// web output use the same camel-case names.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public static ImageScaleMetadataSerializer Current { get; private set; } = new ImageScaleMetadataSerializer();

        public string DefinitionKey => "scale";

        private readonly LowercaseContractResolver _lowercaseContractResolver = new LowercaseContractResolver();
        /// <summary>
        /// Field initializers run before the constructor body, which is why this resolver already
        /// exists when the settings are built.
        /// </summary>
        private readonly DefaultContractResolver _camelCaseContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy()
        };

        public ImageScaleMetadataSerializer()
        {
            _jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = _camelCaseContractResolver
            };
        }

        public Task<ImageScaleMetadata> FromMetadataValuesAsync(LocalImageMetaDataValues values)
        {
            // A null values gives a null model, not defaults. Otherwise each key falls back on its
            // own: HorizontalFOV to 45, VerticalFOV to 35, AspectRatio to 1, Offset to 0,
            // Orientation to an all-zero quaternion and References to an empty list.
            ImageScaleMetadata model;

            // A missing number reads as null, which does not parse, so it gets the fallback, as
            // stored text that does not parse does, e.g. "abc" for RulerLength gives 1.
            model = values == null ? null : new ImageScaleMetadata
            {
                References = JsonHelper.TryDeserialize<System.Collections.Generic.List<ImageScaleMetadata.Reference>>(values.Values.SafeGet("References", () => string.Empty)?.ToString(), () => new System.Collections.Generic.List<ImageScaleMetadata.Reference>(), _jsonSerializerSettings),
                RulerLength = double.TryParse(values.Values.SafeGet("RulerLength", () => null)?.ToString(), out var rulerLength) ? rulerLength : 1d,
                AspectRatio = double.TryParse(values.Values.SafeGet("AspectRatio", () => null)?.ToString(), out var orientation) ? orientation : 1d,
                // Quaternion
                Orientation = JsonHelper.TryDeserialize<ImageScaleMetadata.CustomQuaternion>(values.Values.SafeGet("Orientation", () => string.Empty)?.ToString(), () => new ImageScaleMetadata.CustomQuaternion(0f, 0f, 0f, 0f), _jsonSerializerSettings),
                HorizontalFOV = double.TryParse(values.Values.SafeGet("HorizontalFOV", () => null)?.ToString(), out var horizontalFOV) ? horizontalFOV : 45d,
                VerticalFOV = double.TryParse(values.Values.SafeGet("VerticalFOV", () => null)?.ToString(), out var verticalFOV) ? verticalFOV : 35d,
                Offset = double.TryParse(values.Values.SafeGet("Offset", () => 0)?.ToString(), out var offset) ? offset : 0d
            };

            return Task.FromResult(model);
        }

        /// <summary>
        /// A null metadata gives an empty values object rather than null. The entries start from a
        /// fresh collection, so each key is added once.
        /// </summary>
        public Task<LocalImageMetaDataValues> ToMetaDataValueAsync(ImageScaleMetadata metadata)
        {
            var values = new LocalImageMetaDataValues();
            if (metadata != null)
            {
                values.Values.AddIfNotExists("References", JsonHelper.TrySerialize(metadata.References, _jsonSerializerSettings));
                values.Values.AddIfNotExists("RulerLength", metadata.RulerLength);
                values.Values.AddIfNotExists("AspectRatio", metadata.AspectRatio);
                values.Values.AddIfNotExists("Orientation", metadata.Orientation);
                values.Values.AddIfNotExists("HorizontalFOV", metadata.HorizontalFOV);
                values.Values.AddIfNotExists("VerticalFOV", metadata.VerticalFOV);
                values.Values.AddIfNotExists("Offset", metadata.Offset);
            }

            return Task.FromResult(values);
        }

        public Task<string> SerializeToWebAsync(ImageScaleMetadata metadata)
        {
            return Task.FromResult(JsonHelper.TrySerialize(metadata, _jsonSerializerSettings));
        }

        /// <summary>
        /// The model is serialized and then parsed back as a plain object, so the result carries
        /// camel-case keys; for example, a RulerLength of 2.5 comes out under rulerLength.
        /// </summary>
        public async Task<object> SerializeToWebAsync(LocalImageMetaDataValues values)
        {
            var model = await FromMetadataValuesAsync(values);
            return JsonHelper.TryDeserialize<object>(JsonHelper.TrySerialize(model, _jsonSerializerSettings), () => null);
        }
    }
}
