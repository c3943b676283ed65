/*
 * Contract for a local log history of general messages and upload records: in-memory lists, an
 * event raised for each new entry, Initialize to load from a directory, and methods to clear each
 * log.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pribevel.Telemetry.Logs
{
    public delegate void LogEventGeneralEventHandler(object sender, LogEventGeneralEventArgs eventArgs);
    public delegate void LogEventUploadEventHandler(object sender, LogEventUploadEventArgs eventArgs);

    public interface ILogEventManager
    {
        string LogDirectory { get; }

        List<LogEventGeneral> LogEventsGeneral { get; }
        List<LogEventUpload> LogEventsUpload { get; }

        event LogEventGeneralEventHandler LogEventGeneral;
        event LogEventUploadEventHandler LogEventUpload;

        /// <summary>
        /// In LogEventManager, queue false adds the entry on the caller's thread without writing it
        /// to the file.
        /// </summary>
        void AddLogEventGeneral(string message, bool queue = true);
        void AddLogEventUpload(System.Guid snapshotId, string collection, double? startDepth, double? endDepth, string imageryType, string imageType, string uploadStatus, string errorStatus);

        Task Initialize(string logDirectory);

        void ClearGeneralLogs();
        void ClearUploadLogs();
    }
}
