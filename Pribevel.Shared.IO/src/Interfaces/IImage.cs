/*
 * An image's image type id and MIME type, both read-only.
 */
using System;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IImage
    {
        Guid ImageTypeId { get; }

        string MimeType { get; }
    }
}
