/*
 * Plain data model for mapping metadata: an image type, a grid of rows and columns, a name, and
 * feature types that each pair a name with a colour.
 */
using System.Collections.Generic;

namespace Pribevel.Store.Metadata
{
    public class MappingMetadata
    {
        public class FeatureType
        {
            public string Name { get; set; }

            public string Colour { get; set; }
        }

        public string ImageType { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        public string Name { get; set; }

        public List<FeatureType> FeatureTypes { get; set; } = new List<FeatureType>();
    }
}
