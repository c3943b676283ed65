/*
 * Converts imagery records into depth ranges for overlap and gap detection, and converts the
 * issues found on a range back into ImageryDepthIssue models. Cloud ranges get CLOUD_TAG when
 * mapped. ConvertToIssues reads that tag from each issue's Value to set IsCloud, which is how
 * later code tells cloud conflicts from local ones. Both Map overloads drop records that lack a
 * start or end depth.
 */
using System.Collections.Generic;
using System.Linq;
using Pribevel.Shared.IO.Classes;
using Pribevel.Store.Models;
using Pribevel.Utils.Measurement;

namespace Pribevel.Store.Validation
{
    public static class ImageryDepthValidationHelper
    {
        public const string CLOUD_TAG = "cloud";

        public static ImageryDepthResult ConvertToDepthResult(RangeWithId range)
        {
            return new ImageryDepthResult(range.Id, ConvertToIssues(range));
        }

        public static ImageryDepthIssue[] ConvertToIssues(RangeWithId targetRange)
        {
            // GetDepthRange on the owning range turns each issue into start and end depths.
            // ToArray runs the projection once, so the returned issues are fixed objects.
            return targetRange.Issues
                .Select(issue =>
                {
                    (double start, double end) = targetRange.GetDepthRange(issue);

                    return new ImageryDepthIssue
                    {
                        Start = start,
                        End = end,
                        Type = issue.Type,
                        IsCloud = issue.Value.HasTag(CLOUD_TAG)
                    };
                })
                .ToArray();
        }

        /// <summary>
        /// Maps a collection of IO Imagery to a collection of RangeWithId
        ///
        /// will add a "cloud" tag
        /// </summary>
        /// <param name="cloudImagery"></param>
        /// <returns></returns>
        public static IEnumerable<RangeWithId> Map(IEnumerable<Imagery> cloudImagery)
        {
            // Returns a lazy sequence, so filtering, mapping and tagging happen only when the
            // caller enumerates it. Each enumeration builds new RangeWithId objects.
            return cloudImagery
                .Where(x => x.StartDepth != null && x.EndDepth != null)
                .Select(x =>
                {
                    var tempRange = new RangeWithId
                    {
                        Id = x.Id,
                        Start = x.StartDepth.Value,
                        End = x.EndDepth.Value,
                    };

                    tempRange.AddTag(CLOUD_TAG);

                    return tempRange;
                });
        }

        /// <summary>
        /// Maps a collection of LocalImageryModels to a collection of RangeWithId
        /// </summary>
        /// <param name="localImagery"></param>
        /// <returns></returns>
        public static List<RangeWithId> Map(IEnumerable<LocalImageryModel> localImagery)
        {
            // Returns a List so the validators can append cloud ranges and the target range to it
            // with AddRange and Add.
            return localImagery
                .Where(x => x.StartDepth != null && x.EndDepth != null)
                .Select(x => new RangeWithId
                {
                    Id = x.Id,
                    Start = x.StartDepth.Value,
                    End = x.EndDepth.Value,
                }).ToList();
        }
    }
}
