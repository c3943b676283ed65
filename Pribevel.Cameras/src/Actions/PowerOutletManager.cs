/*
 * Drives up to three power outlets as a capture action. When a target's PreAction or PostAction
 * flag is set, PerformAction switches on the outlets GetOn names from the target's settings and
 * switches off the rest, then the calling thread sleeps for Delay milliseconds. ReadyCheck fails
 * if any wired outlet reports state -1, and Assigned fails if the settings name an outlet with no
 * IOutlet set.
 */
using Pribevel.Cameras.Capture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Cameras.Actions;

public partial class PowerOutletManager : IAction {

    public string ActionName => "PowerOutlet";

    public IOutlet Outlet1 { get; set; }
    public IOutlet Outlet2 { get; set; }
    public IOutlet Outlet3 { get; set; }

    public IDictionary<string, string> ActionSettings = new Dictionary<string, string>();

    public async Task PostOperation(ICaptureActionTarget action, CaptureOperationResults results) {
        if (!action.PostAction) return;

        await PerformAction(action);

        // Thread.Sleep blocks the calling thread even inside this async method; a Delay of zero or
        // less skips the pause.
        if (action.Delay > 0) {
            // Non Async wait
            Thread.Sleep(action.Delay);
        }
    }

    public async Task PreOperation(ICaptureActionTarget action, bool isStart) {
        if (!action.PreAction) return;

        await PerformAction(action);

        if (action.Delay > 0) {
            // Non Async wait
            Thread.Sleep(action.Delay);
        }
    }

    public async Task PerformAction(ICaptureActionTarget action) {
        // Every outlet starts in the off list and each name from GetOn is removed and switched on,
        // so settings naming only outlet2 turn outlet2 on and outlet1 and outlet3 off.
        List<string> offArr = new List<string> { "outlet1", "outlet2", "outlet3" };
        var onArr = GetOn(action.Settings);
        foreach (var outlet in onArr) {
            offArr.Remove(outlet);
            switch (outlet) {
                case "outlet1":
                    // continue moves to the next name when that outlet is not wired; names other
                    // than the three match no case and are ignored.
                    if (Outlet1 == null) continue;
                    await Outlet1.Toggle(true);
                    break;
                case "outlet2":
                    if (Outlet2 == null) continue;
                    await Outlet2.Toggle(true);
                    break;
                case "outlet3":
                    if (Outlet3 == null) continue;
                    await Outlet3.Toggle(true);
                    break;
            }
        }
        // Runs after all switch-ons, so a name listed twice still leaves its outlet on, and only
        // unnamed outlets are switched off.
        foreach (var outlet in offArr) {
            switch (outlet) {
                case "outlet1":
                    if (Outlet1 == null) continue;
                    await Outlet1.Toggle(false);
                    break;
                case "outlet2":
                    if (Outlet2 == null) continue;
                    await Outlet2.Toggle(false);
                    break;
                case "outlet3":
                    if (Outlet3 == null) continue;
                    await Outlet3.Toggle(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Checks every wired outlet, whatever the target; unwired outlets are skipped, so with none
    /// wired the result is true.
    /// </summary>
    public async Task<bool> ReadyCheck(ICaptureActionTarget action) {
        if (Outlet1!= null) {
            int state = await Outlet1.GetState();
            if (state == -1) return false;
        }
        if (Outlet2 != null) {
            int state = await Outlet2.GetState();
            if (state == -1) return false;

        }
        if (Outlet3 != null) {
            int state = await Outlet3.GetState();
            if (state == -1) return false;
        }

        return true;
    }

    /// <summary>
    /// Only outlets named in the settings are checked; an empty name list, or one with only unknown
    /// names, gives true.
    /// </summary>
    public bool Assigned(ICaptureActionTarget action) {
        var onArr = GetOn(action.Settings);
        foreach (var outlet in onArr) {
            switch (outlet) {
                case "outlet1":
                    if (Outlet1== null) return false;
                    continue;
                case "outlet2":
                    if (Outlet2 == null) return false;
                    continue;
                case "outlet3":
                    if (Outlet3 == null) return false;
                    continue;
            }
        }
        return true;
    }
}
