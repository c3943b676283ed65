using Pribevel.Cameras.Actions;
using System;
using System.Collections.Generic;

namespace Pribevel.Cameras.Capture;

/// <summary>
/// A CaptureOperation defines a capture requirement from some sensors onto or into an Imagery Store.
/// The original design was to have only one trigger operation followed by downstream processing operations.
/// This was then abandon for a more flexible design allows multiple trigger operations followed by the downstream processing operations.
/// Currently, only one trigger per pipeline is supported.
/// </summary>
public interface ICaptureOperation {

    /// <summary>
    /// The Guid identifies the operation independently of its Name.
    /// </summary>
    Guid Id { get; set; }

    string Name { get; set; }

    /// <summary>
    /// Output targets pair a sensor source with settings and an image type name.
    /// </summary>
    List<ICaptureOperationTarget> OutputTargets { get; set; }

    /// <summary>
    /// Action targets run around the capture, before or after it, as set by their PreAction and
    /// PostAction flags.
    /// </summary>
    List<ICaptureActionTarget> ActionTargets { get; set; }

    CaptureOperationControl Control { get; set; }
}
