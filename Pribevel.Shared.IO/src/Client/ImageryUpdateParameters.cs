using System;
using System.Collections.Generic;

namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// Creates an imagery (keys set) or updates the one with the given id, replacing its
    /// features and attribute values.
    /// </summary>
    public class ImageryUpdateParameters
    {
        /// <summary>
        /// The same fields a search filters on, here naming the imagery to create.
        /// </summary>
        public class Keys : ImageryQueryParameters
        {
        }

        public class AttributeDefinition
        {
            public string name { get; set; }

            public Dictionary<string, object> attributeValues { get; set; }
        }

        public class FeatureDefinition
        {
            public string name { get; set; }

            public FeatureType[] featureTypes { get; set; }
        }

        public class FeatureType
        {
            public string name { get; set; }

            /// <summary>
            /// One entry per image type, named by the image type name.
            /// </summary>
            public Image[] images { get; set; }
        }

        public class Image
        {
            public string name { get; set; }

            public Feature[] features { get; set; }
        }

        public class Feature
        {
            public Point[] points { get; set; }
        }

        public class Point
        {
            public double x { get; set; }

            public double y { get; set; }

            public int pen { get; set; }
        }

        public Keys keys { get; set; }

        public Guid? id { get; set; }

        public string name { get; set; }

        public double? startDepth { get; set; }

        public double? endDepth { get; set; }

        public double? x { get; set; }

        public double? y { get; set; }

        public double? z { get; set; }

        public FeatureDefinition[] featureDefinitions { get; set; }

        public List<AttributeDefinition> attributeDefinitions { get; set; }
    }
}
