/*
 * A collection as returned by a search or add, tied to its dataset through DatasetId.
 */
using System;

namespace Pribevel.Shared.IO.Classes
{
    public class Collection
    {
        public Guid Id { get; set; }

        public Guid DatasetId { get; set; }

        public string Name { get; set; }
    }
}
