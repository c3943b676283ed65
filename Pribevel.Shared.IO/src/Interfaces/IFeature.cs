using System;
using System.Collections.Generic;

namespace Pribevel.Shared.IO.Interfaces
{
    /// <summary>
    /// A feature drawn on an image of an imagery, as a list of points.
    /// </summary>
    public interface IFeature
    {
        Guid Id { get; set; }

        Guid ImageryId { get; set; }

        Guid FeatureTypeId { get; set; }

        Guid ImageTypeId { get; set; }

        Guid RefImageryId { get; set; }

        List<IPoint> Points { get; set; }
    }
}
