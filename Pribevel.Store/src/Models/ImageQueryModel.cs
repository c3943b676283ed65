/*
 * Flat description of an image by the Ids and names of its workspace, dataset, collection and
 * imagery, with arrays of imagery-type and image-type Ids and names and a MIME type.
 */
using System;

namespace Pribevel.Store.Models
{
    public class ImageQueryModel
    {
        public Guid WorkspaceId { get; set; }
        public string Workspace { get; set; }
        public Guid DatasetId { get; set; }
        public string Dataset { get; set; }
        public Guid CollectionId { get; set; }
        public string Collection { get; set; }
        public Guid ImageryId { get; set; }
        public string Imagery { get; set; }
        public Guid[] ImageryTypeIds { get; set; }
        public string[] ImageryTypes { get; set; }
        public Guid[] ImageTypeIds { get; set; }
        public string[] ImageTypes { get; set; }
        public string MimeType { get; set; }
    }
}
