/*
 * A workspace with its datasets; the interface member exposes the same list typed as IDataset.
 */
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    public class Workspace : IWorkspace
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Readonly { get; set; }

        public List<Dataset> Datasets { get; set; } = new List<Dataset>();

        IEnumerable<IDataset> IWorkspace.Datasets => Datasets;
    }
}
