/*
 * Places thumbnails in a _thumbs subfolder of another provider's directory, reading that base path
 * on each access; Create makes the subfolder and any missing parents.
 */
using System.IO;

namespace Pribevel.Utils.IO
{
    public class MirrorImageThumbnailDirectoryProvider : IDirectoryProvider
    {
        private readonly IDirectoryProvider _baseDirectory;
        public string Directory => Path.Combine(_baseDirectory.Directory, "_thumbs");

        public MirrorImageThumbnailDirectoryProvider(IDirectoryProvider baseDirectory)
        {
            _baseDirectory = baseDirectory;
        }

        public void Create()
        {
            System.IO.Directory.CreateDirectory(Directory);
        }
    }
}
