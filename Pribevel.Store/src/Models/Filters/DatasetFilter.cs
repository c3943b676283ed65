/*
 * Immutable filter for one dataset with optional lists of collection, imagery-type and image-type
 * names, forming the lowest level under WorkspaceFilter. Both constructors check the dataset name
 * with Ensure.String.IsNotNullOrWhiteSpace and store empty arrays in place of missing lists, so
 * the list properties are never null.
 */
using System;
using System.Collections.Generic;
using Pribevel.Utils;

namespace Pribevel.Store.Models.Filters
{
    public class DatasetFilter
    {
        public string Dataset { get; }
        public IEnumerable<string> Collections { get; }
        public IEnumerable<string> ImageryTypes { get; }
        public IEnumerable<string> ImageTypes { get; }

        public DatasetFilter(string dataset)
        {
            Ensure.String.IsNotNullOrWhiteSpace(dataset, nameof(dataset));
            Dataset = dataset;
            Collections = Array.Empty<string>();
            ImageryTypes = Array.Empty<string>();
            ImageTypes = Array.Empty<string>();
        }

        public DatasetFilter(
            string dataset,
            IEnumerable<string>? collections,
            IEnumerable<string>? imageryTypes,
            IEnumerable<string>? imageTypes)
        {
            Ensure.String.IsNotNullOrWhiteSpace(dataset, nameof(dataset));
            Dataset = dataset;
            // Lists given here are kept by reference, not copied, so later changes to a caller's
            // list show through this filter.
            Collections = collections ?? Array.Empty<string>();
            ImageryTypes = imageryTypes ?? Array.Empty<string>();
            ImageTypes = imageTypes ?? Array.Empty<string>();
        }
    }
}
