/*
 * Abstract base that holds an operation's name, an Id that is a new Guid for each instance, its
 * output and action target lists, and its control options, all settable; both lists start empty.
 */
using System;
using System.Collections.Generic;

using Pribevel.Cameras.Actions;

namespace Pribevel.Cameras.Capture
{
    public abstract class CaptureOperation : ICaptureOperation
    {
        public string Name { get; set; }

        public Guid Id { get; set; } = Guid.NewGuid();

        public List<ICaptureOperationTarget> OutputTargets { get; set; } = new List<ICaptureOperationTarget>();

        public List<ICaptureActionTarget> ActionTargets { get; set; } = new List<ICaptureActionTarget>();

        public CaptureOperationControl Control { get; set; } = new CaptureOperationControl();
    }
}
