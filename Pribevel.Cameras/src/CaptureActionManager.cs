/*
 * Maps action type names to action handlers and runs an action's pre-operation or post-operation
 * hook, waiting no longer than the action's timeout. A target whose type has no handler, or only a
 * null one, is skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Pribevel.Cameras.Actions;

namespace Pribevel.Cameras
{
    public class CaptureActionManager : ICameraActionManager
    {
        public IDictionary<string, IAction> Actions { get; set; } = new Dictionary<string, IAction>();

        /// <summary>
        /// With the default Dictionary, an unknown name throws KeyNotFoundException here, unlike in
        /// PreAction and PostAction.
        /// </summary>
        public IAction this[string ActionName] => Actions[ActionName];

        public async Task PreAction(ICaptureActionTarget action, bool isStart)
        {
            if (!Actions.ContainsKey(action.ActionTargetType) || null == Actions[action.ActionTargetType])
            {
                return;
            }

            Task t = Actions[action.ActionTargetType].PreOperation(action, isStart);
            await WaitForTask(t, action);
        }

        public async Task PostAction(ICaptureActionTarget action, Capture.CaptureOperationResults results)
        {
            if (!Actions.ContainsKey(action.ActionTargetType) || null == Actions[action.ActionTargetType])
            {
                return;
            }

            Task t = Actions[action.ActionTargetType].PostOperation(action, results);
            await WaitForTask(t, action);
        }

        /// <summary>
        /// A TimeOut of zero or less is replaced with 2000 on the action itself and passed to
        /// Thread.Sleep as milliseconds, after which a background task cancels the wait. Every
        /// exception is swallowed, whether it comes from that cancellation or from a fault in the
        /// hook, so the hook may still be running when this method returns.
        /// </summary>
        private async Task WaitForTask(Task t, ICaptureActionTarget action)
        {
            CancellationTokenSource token = new CancellationTokenSource();
            if (action.TimeOut <= 0)
            {
                action.TimeOut = 2000;
            }

            Task.Run(() => { Thread.Sleep(action.TimeOut); token.Cancel(); });

            try
            {
                await Task.Run(() => { t.Wait(token.Token); }, token.Token);
            }
            catch
            {
            }
        }
    }
}
