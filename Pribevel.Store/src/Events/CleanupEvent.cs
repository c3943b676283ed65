/*
 * Reports the state of a cleanup run and, when it fails, the error that occurred.
 */
namespace Pribevel.Store.Events
{
    public class CleanupEvent
    {
        public bool IsRunning { get; set; }

        public bool ErrorOccured { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error details are optional, so new CleanupEvent(true) signals only that a cleanup has
        /// started.
        /// </summary>
        public CleanupEvent(bool isRunning, bool error = false, string msg = null)
        {
            IsRunning = isRunning;
            ErrorOccured = error;
            ErrorMessage = msg;
        }
    }
}
