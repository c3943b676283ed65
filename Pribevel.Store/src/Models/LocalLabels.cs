/*
 * Same shape as LocalAttributes, mapping definition name to value name to value, and copied
 * through JSON with an empty instance as the fallback.
 */
using System.Collections.Generic;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;

namespace Pribevel.Store.Models
{
    public class LocalLabels : IDeepCopy<LocalLabels>
    {
        public Dictionary<string, LocalLabelValues> Definitions = new Dictionary<string, LocalLabelValues>();

        public LocalLabels DeepCopy() => JsonHelper.TryDeserialize(JsonHelper.TrySerialize(this), () => new LocalLabels());

        public class LocalLabelValues
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();
        }
    }
}
