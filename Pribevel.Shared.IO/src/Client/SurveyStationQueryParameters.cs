namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// An empty category means every category.
    /// </summary>
    public class SurveyStationQueryParameters
    {
        public string workspacename { get; set; }

        public string category { get; set; }
    }
}
