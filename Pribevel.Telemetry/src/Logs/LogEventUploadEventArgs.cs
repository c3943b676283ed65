/*
 * Hands a newly added upload record to LogEventUpload handlers; fixed at construction.
 */
using System;

namespace Pribevel.Telemetry.Logs
{
    public class LogEventUploadEventArgs : EventArgs
    {
        public LogEventUpload LogEvent { get; private set; }
        public LogEventUploadEventArgs(LogEventUpload logEvent)
        {
            LogEvent = logEvent;
        }
    }
}
