using System.Collections.Generic;

namespace Pribevel.Shared.IO.Interfaces
{
    /// <summary>
    /// A named group of attribute values.
    /// </summary>
    public interface IAttribute
    {
        string name { get; }

        IDictionary<string, object> attributes { get; }
    }
}
