using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Pribevel.Cameras.Actions;

public partial class PowerOutletManager {

    /// <summary>
    /// The outlet names listed under the "on" setting, e.g. on = ["outlet2"]: a JSON array when
    /// the settings were read from JSON, or a list of names. No setting turns nothing on.
    /// </summary>
    private IEnumerable<string> GetOn(IDictionary<string, object> settings) {
        if (settings == null || !settings.TryGetValue("on", out object on) || on == null) {
            return new List<string>();
        }

        return JToken.FromObject(on).ToObject<List<string>>();
    }
}
