/*
 * Turns validator outcomes into UploadingError values. One overload maps any result carrying an
 * exception to an error: a PribevelInvalidResponseException supplies its API error, and any other
 * exception gives Unknown. The other overload maps the first matching issue kind in a depth result
 * to a cloud or local error.
 */
using System;
using System.Linq;
using Pribevel.Sync;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Measurement;
using Pribevel.Store.Extensions;
using UploadingError = Pribevel.Sync.UploadingError;

namespace Pribevel.Store.Validation
{
    public static class ValidationExtensions
    {
        public static bool TryGetError(this IValidatorResult result, out UploadingError error)
        {
            if (result.HasError)
            {
				if (result.Exception is PribevelInvalidResponseException e)
				{
					error = e.ApiError.ToUploadError();

					return true;
				}
				else
				{
					error = UploadingError.Unknown;
					return true;
				}
            }

            error = UploadingError.None;

            return false;
        }

        public static bool TryGetError(this ImageryDepthResult result, out UploadingError error)
        {
            if (result.HasIssues)
            {
                // Issue kinds are checked in a fixed order: overlap, then equal to target, then
                // contained in target. Only the first kind present decides the error. Within that
                // kind, one cloud issue is enough to pick the cloud variant.
                if (result.TryGetIssues(RangeIssueType.Overlap, out var overlaps))
                {
                    var hasCloudOverlap = overlaps.Any(x => x.IsCloud);

                    error = hasCloudOverlap ? UploadingError.CloudOverlap : UploadingError.LocalOverlap;

                    return true;
                }
                
                if (result.TryGetIssues(RangeIssueType.TargetEqualToRange, out var targetEqualToRanges))
                {
                    var hasCloudEqualToTarget = targetEqualToRanges.Any(x => x.IsCloud);

                    error = hasCloudEqualToTarget
                        ? UploadingError.CloudEqualToTarget
                        : UploadingError.LocalEqualToTarget;

                    return true;
                }
                
                if (result.TryGetIssues(RangeIssueType.TargetContainedInRange, out var targetContainedInRanges))
                {
                    var hasCloudContainedTarget = targetContainedInRanges.Any(x => x.IsCloud);

                    error = hasCloudContainedTarget
                        ? UploadingError.CloudContainedTarget
                        : UploadingError.LocalContainedTarget;

                    return true;
                }
            }

            // Also reached when the only issues are of other RangeIssueType values. In that case
            // HasIssues is true but this returns false with None.
            error = UploadingError.None;

            return false;
        }
    }
}
