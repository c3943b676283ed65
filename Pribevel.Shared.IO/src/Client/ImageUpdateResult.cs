/*
 * Server id of the image that an upload created.
 */
using System;

namespace Pribevel.Shared.IO.Client
{
    public class ImageUpdateResult
    {
        public Guid ImageId { get; set; }
    }
}
