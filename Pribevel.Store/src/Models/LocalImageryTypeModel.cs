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

            /// <summary>
            /// Names the app uses for imagery identified by its name, as point imagery is.
            /// </summary>
            Point = point,
            Polygon = point,
            Embedded = point,

            trace,

            /// <summary>
            /// Names the app uses for imagery placed by depth along a line, as trace imagery is.
            /// </summary>
            Trace = trace,
            Linear = trace,
            Line = trace,
            Depth = trace,
            Well = trace,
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
