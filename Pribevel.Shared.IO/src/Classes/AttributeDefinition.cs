using System.Collections.Generic;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// A named group of attribute types that imagery of an imagery type may carry.
    /// </summary>
    public class AttributeDefinition
    {
        public string Name { get; set; }

        public List<AttributeType> AttributeTypes { get; set; } = new List<AttributeType>();
    }
}
