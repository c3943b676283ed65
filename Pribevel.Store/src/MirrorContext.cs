/*
 * Carries flags choosing which kinds of data to mirror (user context, collections, images, survey
 * stations) and the workspace, dataset, collection and imagery type names that scope it.
 */
namespace Pribevel.Store
{
    public class MirrorContext
    {
        public bool MirrorUserContext { get; set; }
        public bool MirrorCollections { get; set; }
        public bool MirrorImages { get; set; }
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }
        public string ImageryTypeName { get; set; }
        public bool MirrorSurveyStations { get; set; }
    }
}
