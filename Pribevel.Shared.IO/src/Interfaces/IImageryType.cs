/*
 * Read-only view of an imagery type: id, name, geometry and content kinds from ImageryType's
 * nested enums, image types and attribute definitions.
 */
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Classes;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IImageryType
    {
        Guid Id { get; }

        string Name { get; }

        ImageryType.GeometryTypes GeometryType { get; }

        ImageryType.ContentTypes ContentType { get; }

        IEnumerable<IImageType> ImageTypes { get; }

        IEnumerable<AttributeDefinition> AttributeDefinitions { get; }
    }
}
