/*
 * Local record of a named workspace and whether it is read-only.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalWorkspaceModel
    {
        public Guid Id { get; set; } = Guid.Empty;

        public bool Readonly { get; set; }

        public string Name { get; set; }
    }
}
