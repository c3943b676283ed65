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
    [Description("Failed")] Failed
}
