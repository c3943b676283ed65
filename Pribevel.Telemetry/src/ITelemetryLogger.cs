/*
 * Contract shared by AppInsightsLogger and DoNothingTelemetry, which lets TelemetryLogger.Instance
 * switch between sending and discarding telemetry. In AppInsightsLogger, the single-argument
 * overloads build a one-entry property dictionary and call the dictionary overloads.
 */
using System;
using System.Collections.Generic;
using Pribevel.Telemetry.Logs;

namespace Pribevel.Telemetry
{
    public interface ITelemetryLogger
    {
        ILogEventManager LogEventManager { get; }
        void AddOrUpdateGlobalProperties(IDictionary<string, string> properties);
        void LogException(Exception ex);
        void LogException(Exception ex, IDictionary<string, string> properties = null);
        void LogError(string eventName, string info);
        void LogError(string eventName, IDictionary<string, string> properties = null);
        void LogEvent(string eventName, string info);
        void LogEvent(string eventName, IDictionary<string, string> properties = null);
        void Flush();
    }
}
