namespace Pribevel.Utils.IO
{
    /// <summary>
    /// Supplies a directory path and a way to create that directory.
    /// </summary>
    public interface IDirectoryProvider
    {
        string Directory { get; }

        void Create();
    }
}
