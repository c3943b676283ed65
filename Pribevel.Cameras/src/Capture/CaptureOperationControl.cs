/*
 * A bag of per-operation options held as properties with defaults: no repeats, no interval
 * increment, increment upward, results saved on completion, no forced review, and no automatic
 * start of the next operation. The nested enums list the choices for some of these options;
 * nothing in this class acts on them.
 */
namespace Pribevel.Cameras.Capture
{
    public class CaptureOperationControl
    {
        public enum IntervalIncrementDirection
        {
            IncrementDown, IncrementUp
        }

        public enum ImageResultsHandlingOptions
        {
            Save,

            Ignore,

            PassThrough
        }

        public enum NamedImageryTargetExtraction
        {
            /// <summary>
            /// Pinned to 0, so this is also the default value of the enum.
            /// </summary>
            UseInitialImageryTarget = 0,
            ReadImageryTargetFromFirstImage
        }

        // Determines how to extract the NamedImageryTarget for a given Operation from the resultant results
        public NamedImageryTargetExtraction ImageryTargetExtractionMethod = NamedImageryTargetExtraction.UseInitialImageryTarget;

        public int RepeatOperation { get; set; } = 0;

        public bool IncrementTargetInterval { get; set; } = false;

        public decimal DefaultTargetIntervalLength { get; set; } = 0;

        public IntervalIncrementDirection IncrementDirection { get; set; } = IntervalIncrementDirection.IncrementUp;

        public bool ForceResultsReview { get; set; } = false;

        public ImageResultsHandlingOptions ResultsHandlingUponCompletion { get; set; } = ImageResultsHandlingOptions.Save;

        public bool AppendResultsAfterOperation { get; set; } = false;

        public bool ExecuteNextOperationUponCompletion { get; set; } = false;
    }
}
