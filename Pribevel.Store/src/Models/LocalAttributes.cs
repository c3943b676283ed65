/*
 * Two-level map from definition name to value name to value; DeepCopy round-trips the whole object
 * through JSON and falls back to an empty instance if that fails.
 */
using System.Collections.Generic;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;

namespace Pribevel.Store.Models
{
    public class LocalAttributes : IDeepCopy<LocalAttributes>
    {
        public LocalAttributes DeepCopy() => JsonHelper.TryDeserialize(JsonHelper.TrySerialize(this), () => new LocalAttributes());

        public Dictionary<string, LocalAttributeValues> Definitions = new Dictionary<string, LocalAttributeValues>();

        public class LocalAttributeValues
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();
        }
    }
}
