using System.Collections.Generic;
using Pribevel.Shared.IO.Classes;

namespace Pribevel.Shared.IO
{
    /// <summary>
    /// What the signed-in user may reach: workspaces, their datasets, imagery types and image
    /// types. The lists hold concrete classes so the context survives a JSON round trip.
    /// </summary>
    public class UserContext
    {
        public List<Workspace> Workspaces { get; set; } = new List<Workspace>();
    }
}
