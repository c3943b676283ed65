/*
 * A dataset with its imagery types; the interface member exposes the same list typed as
 * IImageryType.
 */
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    public class Dataset : IDataset
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<ImageryType> ImageryTypes { get; set; } = new List<ImageryType>();

        IEnumerable<IImageryType> IDataset.ImageryTypes => ImageryTypes;
    }
}
