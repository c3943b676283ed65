/*
 * One general log message, stamped with local creation time unless it is loaded from a file.
 */
using System;

namespace Pribevel.Telemetry.Logs
{
    public class LogEventGeneral
    {
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.Now;
    }
}
