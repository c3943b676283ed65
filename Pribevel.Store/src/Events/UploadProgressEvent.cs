/*
 * Wraps a sync progress report in a percentage scale and adds flags for its start, its end and
 * whether it has a message.
 */
using System;
using Pribevel.Sync;

namespace Pribevel.Store.Events
{
    public class UploadProgressEvent
    {
        public int Progress { get; }

        public string Message { get; private set; }

        public bool HasMessage => !String.IsNullOrEmpty(Message);

        /// <summary>
        /// Values outside 0–100 are clamped by these checks: -5 counts as starting and 120 counts
        /// as stopped.
        /// </summary>
        public bool IsStarting => Progress <= 0;

        public bool IsStopped => Progress >= 100;

        public UploadProgressEvent(ProgressEvent e)
        {
            Progress = e.Progress;
            Message = e.Message;
        }
    }
}
