/*
 * Registry of IAction instances keyed by name, with PreAction taking a target before capture and
 * PostAction taking the target with the capture results.
 */
namespace Pribevel.Cameras;

using Pribevel.Cameras.Actions;
using Pribevel.Cameras.Capture;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ICameraActionManager {
    IDictionary<string, IAction> Actions { get; set; }

    IAction this[string ActionName] {
        get;
    }

    public Task PreAction(ICaptureActionTarget action, bool isStart);
    public Task PostAction(ICaptureActionTarget action, CaptureOperationResults result);

}
