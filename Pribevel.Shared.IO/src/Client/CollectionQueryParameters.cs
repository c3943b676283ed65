namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// match is "equals" (exact name) or "like" (name with * as wildcard, so "*" is every
    /// collection of the dataset).
    /// </summary>
    public class CollectionQueryParameters
    {
        public string workspacename { get; set; }

        public string datasetname { get; set; }

        public string name { get; set; }

        public string match { get; set; }
    }
}
