// Stand-in for Microsoft.AppCenter.Crashes: the error is written to the trace log, nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(x => x.Key + "=" + x.Value));
            Trace.WriteLine($"AppCenter error: {exception}{props}");
        }
    }
}
