/*
 * Local record of a named dataset and the Id of the workspace it belongs to.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalDatasetModel
    {
        public Guid Id { get; set; } = Guid.Empty;

        public Guid WorkspaceId { get; set; } = Guid.Empty;

        public string Name { get; set; }
    }
}
