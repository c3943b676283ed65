namespace Pribevel.Mobile.Core.Helper
{
    /// <summary>
    /// Fixed texts shown in the UI.
    /// </summary>
    public static class StringResource
    {
        public const string NoCollection = "No Collection";
    }
}
