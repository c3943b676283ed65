using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// The values of one attribute definition on an imagery, by attribute name.
    /// </summary>
    public class Attribute : IAttribute
    {
        public string name { get; set; }

        public IDictionary<string, object> attributes { get; set; } = new Dictionary<string, object>();
    }
}
