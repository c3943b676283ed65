/*
 * Read-only identity of an image type: its id and name.
 */
using System;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IImageType
    {
        Guid Id { get; }

        string Name { get; }
    }
}
