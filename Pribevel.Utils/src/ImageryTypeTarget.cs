/*
 * Describes one imagery type by its Id, owning dataset Id, name, and geometry and content type
 * enum values.
 */
using Pribevel.Shared.IO.Classes;
using System;

namespace Pribevel.Utils
{
    public class ImageryTypeTarget
    {
        public Guid Id { get; set; }
        public Guid DataSetId { get; set; }
        public string Name { get; set; }
        public ImageryType.GeometryTypes GeometryType { get; set; }
        public ImageryType.ContentTypes ContentType { get; set; }
    }
}
