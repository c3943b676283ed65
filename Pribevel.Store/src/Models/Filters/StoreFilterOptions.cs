/*
 * Top of the filter hierarchy: holds a sequence of workspace filters, and both a null argument and
 * Empty() give an empty array, so Filters is never null.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Store.Models.Filters
{
    public class StoreFilterOptions
    {
        public IEnumerable<WorkspaceFilter> Filters { get; }

        private StoreFilterOptions()
        {
            Filters = Array.Empty<WorkspaceFilter>();
        }

        public StoreFilterOptions(IEnumerable<WorkspaceFilter>? imageFilters)
        {
            Filters = imageFilters ?? Array.Empty<WorkspaceFilter>();
        }

        /// <summary>
        /// Returns a new empty instance on every call.
        /// </summary>
        public static StoreFilterOptions Empty() => new StoreFilterOptions();
    }
}
