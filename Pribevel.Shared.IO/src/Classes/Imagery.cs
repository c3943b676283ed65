using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// One imagery of a collection: its place (name, depths or coordinates), its images (one per
    /// image type) and its attribute values.
    /// </summary>
    public class Imagery : IImagery
    {
        public class Image : IImage
        {
            public Guid ImageTypeId { get; set; }

            public string MimeType { get; set; }

            /// <summary>
            /// Base64 MD5 of the stored bytes.
            /// </summary>
            public string Checksum { get; set; }
        }

        public Guid Id { get; set; }

        public Guid CollectionId { get; set; }

        public Guid ImageryTypeId { get; set; }

        public string Name { get; set; }

        public double? StartDepth { get; set; }

        public double? EndDepth { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public List<Image> Images { get; set; } = new List<Image>();

        public List<Attribute> AttributeDefinitions { get; set; } = new List<Attribute>();

        IEnumerable<IImage> IImagery.Images => Images;

        IEnumerable<IAttribute> IImagery.AttributeDefinitions => AttributeDefinitions;
    }
}
