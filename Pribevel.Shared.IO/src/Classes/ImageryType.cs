using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// A kind of imagery in a dataset: how it is placed (GeometryType), what it holds
    /// (ContentType), its image types and the attribute definitions its imagery carries.
    /// </summary>
    public class ImageryType : IImageryType
    {
        /// <summary>
        /// point and Point are one value; the stored form is the lower-case name.
        /// </summary>
        public enum GeometryTypes
        {
            none,
            point,
            trace,
            Scalar,
            Point = point
        }

        public enum ContentTypes
        {
            image,
            video,
            coretray,
            downhole
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public GeometryTypes GeometryType { get; set; }

        public ContentTypes ContentType { get; set; }

        public List<ImageType> ImageTypes { get; set; } = new List<ImageType>();

        public List<AttributeDefinition> AttributeDefinitions { get; set; } = new List<AttributeDefinition>();

        IEnumerable<IImageType> IImageryType.ImageTypes => ImageTypes;

        IEnumerable<AttributeDefinition> IImageryType.AttributeDefinitions => AttributeDefinitions;
    }
}
