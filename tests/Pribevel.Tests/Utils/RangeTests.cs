/*
 * Checks how `RangeWithId` marks depth ranges against their neighbours: touching ranges are clean,
 * and gaps, overlaps and ranges equal within tolerance are recorded in each range's `Issues`. Each
 * issue holds a `Type` and the other range as `Value`, and `GetDepthRange` turns an issue into a
 * depth interval. `DetectOverlapsAndGaps` compares a whole set; `FlagIssues` checks one range
 * against others and must pick the closest neighbour on each side.
 */
using System;
using System.Linq;
using Pribevel.Utils.Measurement;
using Xunit;

namespace Pribevel.Tests.Utils
{
    public class RangeTests
    {
        private static RangeWithId Range(double start, double end) =>
            new RangeWithId { Id = Guid.NewGuid(), Start = start, End = end };

        [Fact]
        public void TouchingRangesHaveNoIssues()
        {
            // The ranges are given out of order and meet exactly at 1, so sorting is the
            // detector's job and a shared end counts as continuous.
            var result = RangeWithId.DetectOverlapsAndGaps(new[] { Range(1, 2), Range(0, 1) }, new Tolerance());

            Assert.All(result.Values, r => Assert.False(r.HasIssues));
        }

        [Fact]
        public void GapIsFlaggedOnBothSidesAndSpansTheSpaceBetween()
        {
            var upper = Range(0, 1);
            var lower = Range(2, 3);

            RangeWithId.DetectOverlapsAndGaps(new[] { lower, upper }, new Tolerance());

            var gapAfter = Assert.Single(upper.Issues);
            Assert.Equal(RangeIssueType.GapAfter, gapAfter.Type);
            // The gap spans from the upper range's end (1) to the lower range's start (2), and
            // both sides report the same interval.
            Assert.Equal((1.0, 2.0), upper.GetDepthRange(gapAfter));
            var gapBefore = Assert.Single(lower.Issues);
            Assert.Equal(RangeIssueType.GapBefore, gapBefore.Type);
            Assert.Equal((1.0, 2.0), lower.GetDepthRange(gapBefore));
        }

        [Fact]
        public void OverlapIsFlaggedOnBothWithTheOtherRange()
        {
            var a = Range(0, 2);
            var b = Range(1, 3);

            RangeWithId.DetectOverlapsAndGaps(new[] { a, b }, new Tolerance());

            var issue = Assert.Single(a.Issues);
            Assert.Equal(RangeIssueType.Overlap, issue.Type);
            // For an overlap the interval is the other range's full span, 1 to 3, not the shared
            // part 1 to 2.
            Assert.Equal((1.0, 3.0), a.GetDepthRange(issue));
            Assert.Equal(RangeIssueType.Overlap, Assert.Single(b.Issues).Type);
        }

        [Fact]
        public void RangeEqualWithinToleranceIsFlaggedEqualToTheOther()
        {
            var existing = Range(1, 2);
            // A start that differs by 0.0004 falls inside the default `Tolerance`, so it is
            // flagged as equal rather than as an overlap.
            var target = Range(1.0004, 2);

            RangeWithId.DetectOverlapsAndGaps(new[] { existing, target }, new Tolerance());

            var issue = Assert.Single(target.Issues);
            Assert.Equal(RangeIssueType.TargetEqualToRange, issue.Type);
            Assert.Equal(existing, issue.Value);
            Assert.Equal(target, Assert.Single(existing.Issues).Value);
        }

        [Fact]
        public void NestedRangeDoesNotHideOrInventAGap()
        {
            var outer = Range(0, 10);
            var nested = Range(2, 3);
            var after = Range(11, 12);

            // 2–3 lies inside 0–10, so its end at 3 must not count as a gap to 11; the gap belongs
            // to 0–10, which ends at 10.
            RangeWithId.DetectOverlapsAndGaps(new[] { outer, nested, after }, new Tolerance());

            Assert.False(nested.HasGap());
            Assert.Contains(outer.Issues, i => i.Type == RangeIssueType.GapAfter && i.Value == after);
            Assert.Contains(after.Issues, i => i.Type == RangeIssueType.GapBefore && i.Value == outer);
        }

        [Fact]
        public void FlagIssuesPicksTheClosestRangeOnEachSide()
        {
            var target = Range(5, 6);
            var closestBelow = Range(2, 3);
            var closestAbove = Range(8, 9);

            // Below 5 the nearest is 2–3 (ends at 3, closer than 1), and above 6 the nearest is
            // 8–9.
            target.FlagIssues(new[] { Range(0, 1), closestBelow, closestAbove, Range(10, 11) }, new Tolerance());

            Assert.Equal(closestBelow, target.Issues.Single(i => i.Type == RangeIssueType.GapBefore).Value);
            Assert.Equal(closestAbove, target.Issues.Single(i => i.Type == RangeIssueType.GapAfter).Value);

            // Below, the closest is the range that ends deepest, not the one that starts last.
            var touched = Range(5, 6);
            // 3–4 starts later than 0–5 but ends at 4; choosing it would report a gap from 4 to 5,
            // while 0–5 touches the start at 5.
            touched.FlagIssues(new[] { Range(0, 5), Range(3, 4) }, new Tolerance());
            Assert.False(touched.HasGap());
        }
    }
}
