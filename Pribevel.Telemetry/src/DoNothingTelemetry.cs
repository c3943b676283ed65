/*
 * Implements ITelemetryLogger by discarding every logging call, so code written against the
 * interface can run with telemetry off. LogEventManager still lazily creates a real
 * LogEventManager, so local log history keeps working.
 */
using System;
using System.Collections.Generic;
using Pribevel.Telemetry.Logs;

namespace Pribevel.Telemetry
{
    public class DoNothingTelemetry : ITelemetryLogger
    {
        private Lazy<ILogEventManager> _LogEventManager = new Lazy<ILogEventManager>(() => new LogEventManager());
        public ILogEventManager LogEventManager => _LogEventManager.Value;

        /// <summary>
        /// Returns at once, so replacing this instance through TelemetryLogger.Instance adds no
        /// delay.
        /// </summary>
        public void Flush()
        {
           
        }

        public  void AddOrUpdateGlobalProperties(IDictionary<string, string> properties)
        {
           
        }

        public  void LogError(string eventName, string info)
        {
            
        }

        public void LogError(string eventName, IDictionary<string, string> properties = null)
        {
            
        }

        public void LogEvent(string eventName, string info)
        {
            
        }

        public void LogEvent(string eventName, IDictionary<string, string> properties = null)
        {
            
        }

        public void LogException(Exception ex)
        {
           
        }

        public void LogException(Exception ex, IDictionary<string, string> properties = null)
        {
           
        }
    }
}
