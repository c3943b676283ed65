using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Pribevel.Imaging
{
    /// <summary>
    /// An image of one or more bands, held in a file or in memory, with its metadata grouped by
    /// definition (see MetaDataDefinitions) and then by type (see MetaDataTypes).
    /// </summary>
    public interface IMultibandImage
    {
        string SensorType { get; }

        string Filename { get; }

        string ThumbnailFilename { get; }

        string MimeType { get; }

        IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; }

        Task<Stream> GetFullStreamAsync();

        Task<Stream> GetThumbnailStreamAsync();
    }
}
