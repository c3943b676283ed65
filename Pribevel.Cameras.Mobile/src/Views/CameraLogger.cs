using System;

namespace Pribevel.Cameras.Mobile.Views
{
    /// <summary>
    /// Passes the camera view's progress messages to the logger the page sets; nothing is written
    /// until one is set.
    /// </summary>
    public class CameraLogger
    {
        Action<string> _logger;

        public void SetLogger(Action<string> logger)
        {
            _logger = logger;
        }

        public void Log(string message)
        {
            _logger?.Invoke(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }
    }
}
