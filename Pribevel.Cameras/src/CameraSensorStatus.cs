using System.ComponentModel;

namespace Pribevel.Cameras;

/// <summary>
/// The Description attributes provide the text shown for each status.
/// </summary>
public enum CameraSensorStatus {
    [Description("Waiting")] Waiting,
    [Description("No Sensors")] NoSensors,
    [Description("Not Connected")] NotConnected,
    [Description("Busy")] Busy,
    [Description("Capturing")] Capturing,
    [Description("Failed")] Failed,
    [Description("No Cameras")] NoCameras,
    [Description("Streaming")] STREAMING,
    [Description("Success")] SUCCESS,
    /// <summary>
    /// The names the Android camera and the photo taker use for the members above. BUSY is sent
    /// when a capture starts, so it means Capturing, not Busy (which refuses the capture).
    /// </summary>
    [Description("Waiting")] Idle = Waiting,
    [Description("Capturing")] BUSY = Capturing,
    [Description("Failed")] CAPTURE_ERROR = Failed
}
