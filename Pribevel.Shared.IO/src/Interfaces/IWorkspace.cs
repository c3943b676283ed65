/*
 * Read-only view of a workspace: name, read-only flag and its datasets.
 */
using System.Collections.Generic;

namespace Pribevel.Shared.IO.Interfaces
{
    public interface IWorkspace
    {
        string Name { get; }

        bool Readonly { get; }

        IEnumerable<IDataset> Datasets { get; }
    }
}
