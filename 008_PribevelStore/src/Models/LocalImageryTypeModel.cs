using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Pribevel.Store.Models
{
    /// <summary>
    /// Imagery type; both enums serialize as their names, so renaming a member changes stored JSON.
    /// </summary>
    public class LocalImageryTypeModel
    {
        public enum GeometryTypes
        {
            none,
            point,
            trace,
        }

        public enum ContentTypes
        {
            image,
            video,
            coretray,
            downhole
        }

        public Guid Id { get; set; } = Guid.Empty;

        public Guid DatasetId { get; set; } = Guid.Empty;

        public string Name { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public GeometryTypes GeometryType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ContentTypes ContentType { get; set; }
    }
}
