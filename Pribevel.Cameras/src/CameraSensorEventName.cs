/*
 * Stages of a sensor capture, each with a display description; two aliases share values with
 * existing stages.
 */
using System.ComponentModel;

namespace Pribevel.Cameras;

public enum CameraSensorEventName {
    [Description("Capture Starting")] CaptureStarting,
    [Description("Capture Started")] CaptureStarted,
    [Description("Capturing")] Capturing,
    [Description("Capture Finishing")] CaptureFinishing,
    [Description("Capture Finished")] CaptureFinished,
    [Description("Capture Failed")] CaptureFailed,
    [Description("Capture Cancelled")] CaptureCancelled,
    /// <summary>
    /// The names the Android camera uses for finished and failed.
    /// </summary>
    [Description("Capture Finished")] CaptureCompleted = CaptureFinished,
    /// <summary>
    /// Because aliases share values, CaptureError equals CaptureFailed and ToString may give either
    /// name.
    /// </summary>
    [Description("Capture Failed")] CaptureError = CaptureFailed
}
