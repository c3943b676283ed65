/*
 * Hands a newly added general log entry to LogEventGeneral handlers; the entry can't be replaced
 * after construction.
 */
using System;

namespace Pribevel.Telemetry.Logs
{
    public class LogEventGeneralEventArgs : EventArgs
    {
        public LogEventGeneral LogEvent { get; private set; }
        public LogEventGeneralEventArgs(LogEventGeneral logEvent)
        {
            LogEvent = logEvent;
        }
    }
}
