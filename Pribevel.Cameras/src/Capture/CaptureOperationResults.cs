/*
 * Per-target image results of a capture operation together with its failure events; both lists
 * start empty.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras.Capture
{
    public class CaptureOperationResults
    {
        public List<CaptureImageResult> Results { get; set; } = new List<CaptureImageResult>();

        public List<CameraSensorEvent> FailureEvents { get; set; } = new List<CameraSensorEvent>();
    }
}
