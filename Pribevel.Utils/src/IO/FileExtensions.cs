/*
 * Maps three image MIME types to file extensions by exact, case-sensitive match; any other value,
 * including null or "IMAGE/PNG", throws a plain Exception.
 */
using System;

namespace Pribevel.Utils.IO
{
    static class FileExtensions
    {
        public static string FromMimeType(string mimeType)
        {
            switch (mimeType)
            {
                case "image/jpeg":
                    return ".jpg";
                case "image/tiff":
                    return ".tif";
                case "image/png":
                    return ".png";
                default:
                    throw new Exception("Unknown mime type");
            }
        }
    }
}
