/*
 * Makes Json.NET emit lowercased property names, e.g. FirstName becomes firstname, using
 * current-culture ToLower.
 */
using Newtonsoft.Json.Serialization;

namespace Pribevel.Utils.Helpers
{
    public class LowercaseContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            return propertyName.ToLower();
        }
    }
}
