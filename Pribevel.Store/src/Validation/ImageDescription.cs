using MetadataExtractor;
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Png;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Pribevel.Store.Validation
{
    /// <summary>
    /// Describes one image file; ReadMetadata fills in its byte size and pixel dimensions from the
    /// file.
    /// </summary>
    public class ImageDescription
    {
        public ImageDescription(string name, string mimeType, string thumbnailFileName, string fileName, long fileSize)
        {
            Name = name;
            MimeType = mimeType;
            ThumbnailFileName = thumbnailFileName;
            FileName = fileName;
            FileSize = fileSize;
        }

        public string Name { get; }

        public string MimeType { get; }

        public string ThumbnailFileName { get; }

        public string FileName { get; }

        public long FileSize { get; private set; }

        public Size ImageDimensions { get; private set; }

        /// <summary>
        /// Returns false, leaving the values as they were, when the file cannot be read or holds no
        /// JPEG or PNG dimensions.
        /// </summary>
        public bool ReadMetadata()
        {
            try
            {
                var directories = ImageMetadataReader.ReadMetadata(FileName);

                var jpeg = directories.OfType<JpegDirectory>().FirstOrDefault();
                var png = directories.OfType<PngDirectory>().FirstOrDefault();

                if (jpeg != null)
                {
                    ImageDimensions = new Size(jpeg.GetImageWidth(), jpeg.GetImageHeight());
                }
                else if (png != null)
                {
                    ImageDimensions = new Size(png.GetInt32(PngDirectory.TagImageWidth), png.GetInt32(PngDirectory.TagImageHeight));
                }
                else
                {
                    return false;
                }

                FileSize = new FileInfo(FileName).Length;
                return true;
            }
            catch (Exception ex)
            {
                Telemetry.TelemetryLogger.Instance?.LogException(ex);
                return false;
            }
        }
    }
}
