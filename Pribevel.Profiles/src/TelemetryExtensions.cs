/*
 * Extension methods that log a telemetry event or exception tagged with the profile's id under the
 * key "profileId".
 */
using System;
using System.Collections.Generic;
using Pribevel.Telemetry;
using Pribevel.Utils;
using System.Runtime.CompilerServices;

namespace Pribevel.Profiles
{
    public static class TelemetryExtensions
    {
        public static void LogEvent(this IBaseProfile profile, string eventName, [CallerMemberName] string callerMemberName ="", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
            var properties = new Dictionary<string, string>();
            // Casting the nullable Id to object selects the ToKey extension on object, which
            // receives null when profile is null.
            properties.Add("profileId", ((object)profile?.Id).ToKey());
            TelemetryLogger.Instance?.LogEvent(eventName, properties);
        }
        public static void LogException(this ITelemetryLogger telemetryLogger, IBaseProfile profile, Exception exp, [CallerMemberName] string callerMemberName = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLineNumber = 0)
        {
            var properties = new Dictionary<string, string>();
            properties.Add("profileId", ((object)profile?.Id).ToKey());
            // Logs through the logger the method was called on rather than
            // TelemetryLogger.Instance.
            telemetryLogger.LogException(exp, properties);
        }
    }
}
