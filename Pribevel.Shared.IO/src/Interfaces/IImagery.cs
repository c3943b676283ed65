/*
 * Read-only view of an imagery: id, name, nullable start and end depths, X, Y, Z position, images
 * and attribute definitions.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IImagery
    {
        Guid Id { get; }

        string Name { get; }

        double? StartDepth { get; }

        double? EndDepth { get; }

        double? X { get; }

        double? Y { get; }

        double? Z { get; }

        IEnumerable<IImage> Images { get; }

        IEnumerable<IAttribute> AttributeDefinitions { get; }
    }
}
