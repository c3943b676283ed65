/*
 * Operation whose Execute turns earlier capture results into new ones, given pipeline settings.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras.Capture;

public interface ICaptureProcessingOperation : ICaptureOperation {
    List<ICaptureOperationTarget> InputTargets { get; set; }

    List<CaptureImageResult> Execute(List<CaptureImageResult> inputResults, CapturePipelineSettings settings);
}
