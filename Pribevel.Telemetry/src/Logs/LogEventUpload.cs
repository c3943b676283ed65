/*
 * One upload record as written to and read from the upload log; depths are nullable, and TimeStamp
 * defaults to local creation time unless a loaded line supplies one.
 */
using System;

namespace Pribevel.Telemetry.Logs
{
    public class LogEventUpload
    {
        public Guid SnapshotId { get; set; }
        public string Collection { get; set; }
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public string ImageryType { get; set; }
        public string ImageType { get; set; }
        public string UploadStatus { get; set; }
        public string ErrorStatus { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.Now;
    }
}
