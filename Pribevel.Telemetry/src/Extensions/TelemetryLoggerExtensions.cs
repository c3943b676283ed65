/*
 * Shortcuts that log the fixed application lifecycle events through any ITelemetryLogger, plus
 * sign-in and sign-out helpers that set or reset the user-related global properties around their
 * events.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Telemetry.Extensions
{
    public static class TelemetryLoggerExtensions
    {
        public static void LogApplicationStart(this ITelemetryLogger logger, IDictionary<string, string> properties = null)
        {
            logger.LogEvent(TelemetryEvents.ApplicationStart, properties);
        }

        public static void LogApplicationExit(this ITelemetryLogger logger, IDictionary<string, string> properties = null)
        {
            logger.LogEvent(TelemetryEvents.ApplicationExit, properties);
        }

        /// <summary>
        /// A missing userId or token becomes Guid.Empty as a string, the same value that LogSignOut
        /// writes.
        /// </summary>
        public static void LogSignIn(this ITelemetryLogger logger, string accountName, Guid? userId = default, Guid? token = default)
        {
            IDictionary<string, string> properties = new Dictionary<string, string>
            {
                { TelemetryPropertyNames.IMAGOUSERNAME, accountName },
                { TelemetryPropertyNames.IMAGOSESSIONID, token.GetValueOrDefault().ToString() },
                { TelemetryPropertyNames.IMAGOUSERID, userId.GetValueOrDefault().ToString() }
            };

            // Globals are set before the event, so the sign-in event already carries the user
            // properties.
            logger.AddOrUpdateGlobalProperties(properties);
            logger.LogEvent(TelemetryEvents.ApplicationSignIn);
        }

        public static void LogSignOut(this ITelemetryLogger logger)
        {
            // The event is logged before the reset, so the sign-out event still carries the
            // signed-in user's properties.
            logger.LogEvent(TelemetryEvents.ApplicationSignOut);

            IDictionary<string, string> properties = new Dictionary<string, string>
            {
                { TelemetryPropertyNames.IMAGOUSERNAME, null }
                ,{ TelemetryPropertyNames.IMAGOSESSIONID, Guid.Empty.ToString() }
                ,{ TelemetryPropertyNames.IMAGOUSERID, Guid.Empty.ToString() }
            };

            logger.AddOrUpdateGlobalProperties(properties);
        }
    }
}
