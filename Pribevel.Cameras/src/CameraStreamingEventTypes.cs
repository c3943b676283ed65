/*
 * Kinds of streaming event: started, stopped or error.
 */
namespace Pribevel.Cameras {
    public enum CameraStreamingEventTypes {
        Started,
        Error,
        Stopped
    }
}
