/*
 * Read-only view of a dataset: its id, name and imagery types.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IDataset
    {
        Guid Id { get; }

        string Name { get; }

        IEnumerable<IImageryType> ImageryTypes { get; }
    }
}
