/*
 * Names an image file by its Guid's default hyphenated text plus the extension for its MIME type;
 * FileName calls FromMimeType on every read, so an unsupported type throws there.
 */
using System;

namespace Pribevel.Utils.IO
{
    public class ImageIdFileNameProvider : IFileNameProvider
    {
        public Guid Id { get; }

        public string MimeType { get; }

        public string FileNameWithoutExtension => Id.ToString();

        public string FileName => FileNameWithoutExtension + FileExtensions.FromMimeType(MimeType);

        public ImageIdFileNameProvider(Guid id, string mimeType)
        {
            Id = Ensure.Argument.IsNotDefault(id);
            MimeType = Ensure.String.IsNotNullOrWhiteSpace(mimeType);
        }
    }
}
