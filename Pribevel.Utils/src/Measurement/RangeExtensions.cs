/*
 * Gives the span an issue describes relative to its target: the gap between the two for GapAfter
 * or GapBefore, otherwise the other range itself. For target 10-20 and GapAfter to 25-30 it
 * returns (20, 25).
 */
using System;

namespace Pribevel.Utils.Measurement
{
    public static class RangeExtensions
    {
        public static (double, double) GetDepthRange(this RangeWithId target, RangeIssue issue)
        {
            switch (issue.Type)
            {
                case RangeIssueType.GapAfter:
                    return (target.End, issue.Value.Start);
                case RangeIssueType.GapBefore:
                    return (issue.Value.End, target.Start);
                default:
                    return (issue.Value.Start, issue.Value.End);
            }
        }
    }
}
