/*
 * Seven implementations of IMultibandImage expose an image either from a path on disk or from a
 * byte buffer held in memory. Each returns a fresh read-only Stream wrapped in an already
 * completed Task. The file-backed classes open the file only when GetFullStreamAsync is called,
 * and their thumbnail stream is null. The memory-backed classes hand out the same bytes for both
 * the full and the thumbnail stream. All of them convert metadata the same way: the caller's
 * nested dictionaries become a new outer read-only map, whose inner dictionaries are the caller's
 * own objects.
 */
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Pribevel.Shared.IO;

namespace Pribevel.Imaging
{
    /// <summary>
    /// SensorType starts as RGB, but the constructor overwrites it with its argument, so passing an
    /// explicit null leaves SensorType null.
    /// </summary>
    public class CR2ImageFile : IMultibandImage
    {

        public string SensorType { get; } = "RGB";

        public CR2ImageFile(string filename, string sensorType = "RGB", Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            Filename = filename;
            SensorType = sensorType;
            // ToDictionary builds a new outer dictionary, so later additions to the caller's outer
            // map are not seen here. Each inner dictionary is the same instance cast to read-only,
            // though, so changes made to it still show through. Null metadata gives an empty map
            // rather than null.
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/cr2";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public Task<Stream> GetFullStreamAsync()
        {
            // Each call opens a new FileStream that the caller must dispose. FileMode.Open throws
            // if the file is missing at call time, not at construction. This overload shares the
            // file for reading only, so while the stream is open, writers are blocked. Because the
            // Task is already completed, the open happens synchronously.
            return Task.FromResult<Stream>(new FileStream(Filename, FileMode.Open, FileAccess.Read));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            // No thumbnail is produced: callers get a completed Task whose result is null and must
            // check for it before reading. ThumbnailFilename is not consulted.
            return Task.FromResult<Stream>(null);
        }
    }

    /// <summary>
    /// Unlike the RGB file classes, the constructor takes no sensor type, so SensorType is always
    /// Spectral.
    /// </summary>
    public class ENVIImageFile : IMultibandImage
    {
        public string SensorType { get; } = "Spectral";

        public ENVIImageFile(string filename, Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            Filename = filename;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/envi";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public Task<Stream> GetFullStreamAsync()
        {
            return Task.FromResult<Stream>(new FileStream(Filename, FileMode.Open, FileAccess.Read));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            return Task.FromResult<Stream>(null);
        }
    }

    /// <summary>
    /// Wraps the whole byte array without copying it, so later writes to that array by its owner
    /// are visible in every stream handed out. The constructor does not set Filename, which stays
    /// null until assigned.
    /// </summary>
    public class ENVIMemoryImage : IMultibandImage
    {
        public string SensorType { get; } = "Spectral";

        private readonly byte[] _bytes;
        private readonly string _header;

        public ENVIMemoryImage(byte[] bytes, int width, int height, Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                       ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
            _bytes = bytes;
            // Width and Height are stored as given, and nothing checks them against the length of
            // the byte array.
            Width = width;
            Height = height;
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/envi";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public int Width { get; }

        public int Height { get; }

        public Task<Stream> GetFullStreamAsync()
        {
            // The MemoryStream reads the array in place, and each call returns an independent
            // stream with its own position. Setting writable to false makes Write throw. A null
            // array throws ArgumentNullException here rather than in the constructor.
            return Task.FromResult<Stream>(new MemoryStream(_bytes, writable: false));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            // The thumbnail is the full image data, not a reduced copy.
            return Task.FromResult<Stream>(new MemoryStream(_bytes, writable: false));
        }
    }

    public class JPEGImageFile : IMultibandImage
    {
        public string SensorType { get; } = "RGB";

        public JPEGImageFile(string filename, string sensorType = "RGB", Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            Filename = filename;
            SensorType = sensorType;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/jpeg";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public Task<Stream> GetFullStreamAsync()
        {
            return Task.FromResult<Stream>(new FileStream(Filename, FileMode.Open, FileAccess.Read));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            return Task.FromResult<Stream>(null);
        }
    }

    /// <summary>
    /// Holding an ArraySegment lets a slice of a larger buffer be exposed without copying. For
    /// example, a segment with Offset 100 and Count 5000 yields streams of Length 5000 that start
    /// at position 0 over array bytes 100 through 5099.
    /// </summary>
    public class JPEGMemoryImage : IMultibandImage
    {
        public string SensorType { get; } = "RGB";

        private readonly ArraySegment<byte> _bytes;

        public JPEGMemoryImage(ArraySegment<byte> bytes, int width, int height, Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            _bytes = bytes;
            Width = width;
            Height = height;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/jpeg";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public int Width { get; }

        public int Height { get; }

        public Task<Stream> GetFullStreamAsync()
        {
            // Setting publiclyVisible to true lets readers reach the array through GetBuffer or
            // TryGetBuffer. GetBuffer returns the whole array, including bytes outside the
            // segment, so readers must apply Offset themselves. A default segment has a null Array
            // and makes this throw.
            return Task.FromResult<Stream>(new MemoryStream(_bytes.Array, _bytes.Offset, _bytes.Count, writable: false, publiclyVisible: true));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            // Returns the same bytes as the full stream.
            return Task.FromResult<Stream>(new MemoryStream(_bytes.Array, _bytes.Offset, _bytes.Count, writable: false, publiclyVisible: true));
        }
    }

    public class PNGImageFile : IMultibandImage
    {
        public string SensorType { get; } = "RGB";

        public PNGImageFile(string filename, string sensorType = "RGB", Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            Filename = filename;
            SensorType = sensorType;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/png";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public Task<Stream> GetFullStreamAsync()
        {
            return Task.FromResult<Stream>(new FileStream(Filename, FileMode.Open, FileAccess.Read));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            return Task.FromResult<Stream>(null);
        }
    }

    public class PNGMemoryImage : IMultibandImage
    {
        public string SensorType { get; } = "RGB";

        private readonly ArraySegment<byte> _bytes;

        public PNGMemoryImage(ArraySegment<byte> bytes, int width, int height, Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            _bytes = bytes;
            Width = width;
            Height = height;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        public string MimeType => "image/png";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public int Width { get; }

        public int Height { get; }

        public Task<Stream> GetFullStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(_bytes.Array, _bytes.Offset, _bytes.Count, writable: false, publiclyVisible: true));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(_bytes.Array, _bytes.Offset, _bytes.Count, writable: false, publiclyVisible: true));
        }
    }

    public class TIFFImageFile : IMultibandImage
    {
        public string SensorType { get; } = "RGB";

        public TIFFImageFile(string filename, string sensorType = "RGB", Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            Filename = filename;
            SensorType = sensorType;
            MetaData = metadata?.ToDictionary(pair => pair.Key, pair => (IReadOnlyDictionary<string, object>)pair.Value)
                        ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public string Filename { get; set; }

        public string ThumbnailFilename { get; set; }

        /// <summary>
        /// MimeType is fixed for the class and is not derived from the file's content or extension.
        /// </summary>
        public string MimeType => "image/tiff";

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public Task<Stream> GetFullStreamAsync()
        {
            return Task.FromResult<Stream>(new FileStream(Filename, FileMode.Open, FileAccess.Read));
        }

        public Task<Stream> GetThumbnailStreamAsync()
        {
            return Task.FromResult<Stream>(null);
        }
    }
}
