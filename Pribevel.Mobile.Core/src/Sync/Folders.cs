namespace Pribevel.Mobile.Core.Sync
{
    /// <summary>
    /// Kind of upload session; no session kind is named by the code yet.
    /// </summary>
    public enum Folders
    {
    }
}
