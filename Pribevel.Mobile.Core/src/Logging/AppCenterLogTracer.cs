/*
 * Forwards errors and events to App Center, sending exceptions to Crashes and named events to
 * Analytics. It implements two event-logger interfaces with identical members explicitly, and each
 * routes to the same public methods, so callers get the same behaviour through either interface.
 */
using Pribevel.Shared.IO;
using Pribevel.Utils;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace Pribevel.Mobile.Core.Logging
{
    public class AppCenterLogTracer : IAppCenterLogTracer, Pribevel.Shared.IO.IEventLogger, Pribevel.Utils.IEventLogger
    {
        public void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {
            Crashes.TrackError(ex, properties);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }

        void Pribevel.Shared.IO.IEventLogger.TrackError(Exception ex, IDictionary<string, string> properties)
        {
            TrackError(ex, properties);
        }

        void Pribevel.Shared.IO.IEventLogger.TrackEvent(string name, IDictionary<string, string> properties)
        {
            TrackEvent(name, properties);
        }

        void Pribevel.Utils.IEventLogger.TrackError(Exception ex, IDictionary<string, string> properties)
        {
            TrackError(ex, properties);
        }

        void Pribevel.Utils.IEventLogger.TrackEvent(string name, IDictionary<string, string> properties)
        {
            TrackEvent(name, properties);
        }

        /// <summary>
        /// A string error is reported as an Analytics event named by its text, not through Crashes,
        /// and a null property map is replaced with an empty one.
        /// </summary>
        public void TrackError(string err, IDictionary<string, string> properties = null)
        {
            var props = properties ?? new Dictionary<string, string>();
            TrackEvent(err, props);
        }
    }
}
