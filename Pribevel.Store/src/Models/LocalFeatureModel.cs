/*
 * Local record of a feature drawn on imagery. It holds Ids that link it to its imagery, feature
 * type, image type and a reference imagery, plus a list of points and its upload state.
 */
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Utils;
using Newtonsoft.Json;

namespace Pribevel.Store.Models
{
    public class LocalFeatureModel : IFeature
    {
        public Guid Id { get; set; } = Guid.Empty;

        public Guid ImageryId { get; set; } = Guid.Empty;

        public Guid FeatureTypeId { get; set; } = Guid.Empty;

        public Guid ImageTypeId { get; set; } = Guid.Empty;

        public Guid RefImageryId { get; set; } = Guid.Empty;

        public List<IPoint> Points { get; set; } = new List<IPoint>();

        public ImageUploadingStatus UploadStatus { get; set; }

        public ImageUploadingError UploadError { get; set; }

        /// <summary>
        /// Clone copies X, Y and Pen, which are all value types, so the clone shares no state with
        /// the original point.
        /// </summary>
        public class Point : IPoint
        {
            public IPoint Clone() => new Point
            {
                X = X,
                Y = Y,
                Pen = Pen
            };

            public double X { get; set; }

            public double Y { get; set; }

            public int Pen { get; set; }
        }
    }
}
