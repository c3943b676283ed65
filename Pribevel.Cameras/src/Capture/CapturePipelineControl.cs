/*
 * Run flags for one pipeline; WaitOnSensors starts false and changes only while
 * AllowChangeWaitOnSensors is true.
 */
namespace Pribevel.Cameras.Capture;

public class CapturePipelineControl {
    public bool AllowChangeWaitOnSensors { get; set; } = true;

    private bool _WaitOnSensors;
    public bool WaitOnSensors {
        get => _WaitOnSensors;
        set {
            // With the lock flag false, assignments are silently dropped.
            if (AllowChangeWaitOnSensors) {
                _WaitOnSensors = value;
            }
        }
    }
    
    public string ImageryTypeName { get; set; }

    public bool AutoCaptureAfterValidNewInterval { get; set; }
}
