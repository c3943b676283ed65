using System;
using System.Collections.ObjectModel;
using System.Linq;
using Pribevel.Utils.Measurement;

namespace Pribevel.Store.Validation
{
    /// <summary>
    /// A ImageryDepthResult model for the imagery overlap validators.
    /// </summary>
    public class ImageryDepthResult
    {
        /// <summary>
        /// the RecordId of the object that's being validated
        /// </summary>
        public Guid ImageryId { get; }

        /// <summary>
        /// List of depth issues
        /// </summary>
        public ReadOnlyCollection<ImageryDepthIssue> Issues { get; }

        /// <summary>
        /// Return's true if the there are any issues
        /// </summary>
        public bool HasIssues => Issues.Count > 0;

        /// <summary>
        /// Creates a new ImageryDepthResult with a list of ImageryDepthIssue.
        /// </summary>
        /// <param name="imageryId"></param>
        /// <param name="issues"></param>
        /// <exception cref="ArgumentNullException">If issues is null</exception>
        public ImageryDepthResult(Guid imageryId, ImageryDepthIssue[] issues)
        {
            // ImageryId is kept as given and is not checked against the issues.
            ImageryId = imageryId;
            // The collection wraps the array passed in, so later writes to that array show through
            // Issues.
            Issues = new ReadOnlyCollection<ImageryDepthIssue>(issues);
        }

        /// <summary>
        /// Tries to get the specified issue type. Will return false if none was found.
        /// </summary>
        /// <param name="issueType">The RangeIssueType of the issues searching for</param>
        /// <param name="issues">Returns all of the issues with that RangeIssueType, or an empty array.</param>
        public bool TryGetIssues(RangeIssueType issueType, out ImageryDepthIssue[] issues)
        {
            issues = Issues.Where(x => x.Type == issueType).ToArray();

            // issues is never null, even when the result is false, so callers can use it without a
            // check.
            return issues.Length != 0;
        }

        /// <summary>
        /// Same as the type overload but with a caller-supplied filter, for example one that
        /// selects only cloud issues.
        /// </summary>
        public bool TryGetIssues(Func<ImageryDepthIssue, bool> predicate, out ImageryDepthIssue[] issues)
        {
            issues = Issues.Where(predicate).ToArray();

            return issues.Length != 0;
        }

        /// <summary>
        /// Returns true issue type if it exists in the Issues collection
        /// </summary>
        /// <param name="issueType"></param>
        /// <returns></returns>
        public bool HasIssueType(RangeIssueType issueType)
        {
            return Issues.Any(x => x.Type == issueType);
        }

        /// <summary>
        /// True as soon as any issue matches the predicate; an empty Issues collection always gives
        /// false.
        /// </summary>
        public bool HasIssueType(Func<ImageryDepthIssue, bool> predicate)
        {
            return Issues.Any(predicate);
        }
    }
}
