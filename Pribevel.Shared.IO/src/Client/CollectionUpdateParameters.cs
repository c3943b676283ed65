/*
 * Names the workspace and dataset that AddCollection adds the new collection to.
 */
namespace Pribevel.Shared.IO.Client
{
    public class CollectionUpdateParameters
    {
        public string workspaceName { get; set; }

        public string datasetName { get; set; }

        public string name { get; set; }
    }
}
