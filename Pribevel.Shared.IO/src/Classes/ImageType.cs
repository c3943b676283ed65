/*
 * An image type within an imagery type, identified by Id and named.
 */
using System;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    public class ImageType : IImageType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
