/*
 * Trigger-tagged CaptureOperation that adds no members of its own.
 */
namespace Pribevel.Cameras.Capture;

public class CaptureTriggerOperation : CaptureOperation, ICaptureTriggerOperation {

}
