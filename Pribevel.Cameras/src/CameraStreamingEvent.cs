/*
 * An immutable streaming event that carries its type and an optional exception, which stays null
 * unless the caller supplies one.
 */
using System;

namespace Pribevel.Cameras
{
    public class CameraStreamingEvent
    {
        public CameraStreamingEvent(CameraStreamingEventTypes type, Exception ex = null)
        {
            EventType = type;
            Error = ex;
        }

        public CameraStreamingEventTypes EventType { get; }

        public Exception Error { get; }
    }
}
