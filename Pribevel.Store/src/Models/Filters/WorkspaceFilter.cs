/*
 * Immutable filter for one workspace and its dataset filters, sitting between StoreFilterOptions
 * and DatasetFilter. Both constructors check the workspace name with
 * Ensure.String.IsNotNullOrWhiteSpace, and a null dataset list becomes an empty array.
 */
using System;
using System.Collections.Generic;
using Pribevel.Utils;

namespace Pribevel.Store.Models.Filters
{
    public class WorkspaceFilter
    {
        public string Workspace { get; }
        public IEnumerable<DatasetFilter> DatasetFilters { get; }

        public WorkspaceFilter(string workspace)
        {
            Ensure.String.IsNotNullOrWhiteSpace(workspace, nameof(workspace));
            Workspace = workspace;
            DatasetFilters = Array.Empty<DatasetFilter>();
        }

        public WorkspaceFilter(
            string workspace,
            IEnumerable<DatasetFilter>? datasetFilters)
        {
            Ensure.String.IsNotNullOrWhiteSpace(workspace, nameof(workspace));
            Workspace = workspace;
            DatasetFilters = datasetFilters ?? Array.Empty<DatasetFilter>();
        }
    }
}
