/*
 * Mutable holder for one local workspace, dataset and collection model, each set independently.
 */
using Pribevel.Store.Models;

namespace Pribevel.Mobile.Core.Models
{
    public class SelectedCollection
    {
        public LocalWorkspaceModel Workspace { get; set; }

        public LocalDatasetModel Dataset { get; set; }

        public LocalCollectionModel Collection { get; set; }
    }
}
