/*
 * Contract for a named action around a capture: ReadyCheck and Assigned test a target, then
 * PreOperation and PostOperation run it.
 */
using Pribevel.Cameras.Capture;
using System.Threading.Tasks;

namespace Pribevel.Cameras.Actions;
public interface IAction {
    string ActionName { get; }

    Task<bool> ReadyCheck(ICaptureActionTarget action);

    bool Assigned(ICaptureActionTarget action);

    Task PreOperation(ICaptureActionTarget action, bool isStart);

    Task PostOperation(ICaptureActionTarget action, CaptureOperationResults results);
}
