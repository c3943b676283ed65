/*
 * Holds seven Guid ids that locate one image, from workspace and dataset down through imagery
 * type, image type, collection and imagery; none of them are checked.
 */
using Pribevel.Shared.IO.Classes;
using Newtonsoft.Json;
using System;

namespace Pribevel.Utils
{
    public class ImageryAddress
    {
        public Guid WorkspaceId { get; set; }
        public Guid DatasetId { get; set; }
        public Guid ImageryTypeId { get; set; }

        public Guid ImageTypeId { get; set; }
        public Guid CollectionId { get; set; }
        public Guid ImageryId { get; set; }
        public Guid ImageId { get; set; }
    }
}
