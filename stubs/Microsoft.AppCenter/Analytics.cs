// Stand-in for Microsoft.AppCenter.Analytics: the event is written to the trace log, nothing is sent.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(x => x.Key + "=" + x.Value));
            Trace.WriteLine($"AppCenter event: {name}{props}");
        }
    }
}
