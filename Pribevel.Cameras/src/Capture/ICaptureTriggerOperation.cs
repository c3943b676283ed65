namespace Pribevel.Cameras.Capture;

/// <summary>
/// Marks the operations that trigger a capture; the pipeline picks its triggers out of its
/// operations by this type.
/// </summary>
public interface ICaptureTriggerOperation : ICaptureOperation {

}
