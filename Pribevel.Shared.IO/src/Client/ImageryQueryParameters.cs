namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// Names choose the scope; a name, depth or coordinate left null does not filter.
    /// </summary>
    public class ImageryQueryParameters
    {
        public string workspaceName { get; set; }

        public string datasetName { get; set; }

        public string collectionName { get; set; }

        public string imageryTypeName { get; set; }

        public string name { get; set; }

        public double? startDepth { get; set; }

        public double? endDepth { get; set; }

        public double? x { get; set; }

        public double? y { get; set; }

        public double? z { get; set; }
    }
}
