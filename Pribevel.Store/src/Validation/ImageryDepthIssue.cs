using Pribevel.Utils.Measurement;

namespace Pribevel.Store.Validation
{
    /// <summary>
    /// A ImageryDepthIssue model for the imagery overlap validators.
    /// </summary>
    public class ImageryDepthIssue
    {
        /// <summary>
        /// The top of the depth range
        /// </summary>
        public double Start { get; set; }

        /// <summary>
        /// The bottom of the depth range
        /// </summary>
        public double End { get; set; }

        /// <summary>
        /// Whether the issue is an overlap, a gap or something else.
        /// </summary>
        public RangeIssueType Type { get; set; }

        /// <summary>
        /// Whether this issue is a cloud issue, or whether it's a native record issue
        /// </summary>
        public bool IsCloud { get; set; }
    }
}
