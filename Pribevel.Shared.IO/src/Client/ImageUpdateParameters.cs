using System.IO;
using Newtonsoft.Json;

namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// One image to upload into the imagery named by the keys; dataStream holds its bytes and is
    /// sent as the file, the rest as JSON.
    /// </summary>
    public class ImageUpdateParameters
    {
        public string workspaceName { get; set; }

        public string datasetName { get; set; }

        public string collectionName { get; set; }

        public string imageryTypeName { get; set; }

        public string imageTypeName { get; set; }

        public string name { get; set; }

        public double? startDepth { get; set; }

        public double? endDepth { get; set; }

        public string imageFileName { get; set; }

        public string mimeType { get; set; }

        [JsonIgnore]
        public Stream dataStream { get; set; }
    }
}
