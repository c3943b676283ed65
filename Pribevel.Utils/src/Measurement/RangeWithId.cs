/*
 * Models a Start-End range with an Id that collects issues found by comparing it with other
 * ranges: overlaps, gaps and near-identical ranges. FlagIssues checks one range against a set,
 * while the static DetectOverlapsAndGaps checks every member of a set against its neighbours. Both
 * first sort and collapse duplicates through SortAndRemoveDuplicates, and issues added to a kept
 * range are copied to its duplicates. Issues, tags and duplicates only ever accumulate, so running
 * detection again on the same objects adds further entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pribevel.Utils.Measurement
{
    public class RangeWithId
    {
        /// <summary>
        /// The three lists are exposed through read-only wrappers built in the constructor; these
        /// are live views that show later additions.
        /// </summary>
        private readonly List<RangeWithId> _duplicates = new List<RangeWithId>();

        private readonly List<RangeIssue> _issues = new List<RangeIssue>();

        private readonly List<string> _tags = new List<string>(); 

        public Guid Id { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        public ReadOnlyCollection<RangeWithId> Duplicates { get; }

        public ReadOnlyCollection<RangeIssue> Issues { get; }

        public ReadOnlyCollection<string> Tags { get; }

        public bool HasIssues => Issues.Count > 0;

        public RangeWithId()
        {
            Duplicates = new ReadOnlyCollection<RangeWithId>(_duplicates);
            Issues = new ReadOnlyCollection<RangeIssue>(_issues);
            Tags = new ReadOnlyCollection<string>(_tags);
        }

        public void AddTag(string tag)
        {
            _tags.Add(tag);
        }

        public bool HasTag(string tag, bool includeDuplicates = true)
        {
            // Tag match is ordinal; with includeDuplicates it also checks each duplicate's own
            // tags, one level deep.
            return _tags.Any(x => string.Equals(x, tag)) || (includeDuplicates && Duplicates.Any(x => x.HasTag(tag, false)));
        }

        public bool HasIssue(RangeIssueType issueType)
        {
            return Issues.Any(x => x.Type == issueType);
        }

        public bool HasIssue(Func<RangeIssue, bool> predicate)
        {
            return Issues.Any(predicate);
        }

        public bool HasGap()
        {
            return HasIssue(x => x.Type == RangeIssueType.GapAfter || x.Type == RangeIssueType.GapBefore);
        }

        /// <summary>
        /// Overlapping items are flagged on both sides, while a gap to the closest range before or
        /// after is flagged on this range only; sorting also marks near-identical items against
        /// each other. For this 10-20 and items 0-5, 3-8 and 20-30 with tolerance 0.001, 3-8
        /// becomes the previous item and a GapBefore is added, while 20-30 touches End, so no
        /// GapAfter.
        /// </summary>
        public void FlagIssues(IEnumerable<RangeWithId> items, Tolerance tolerance)
        {
            var orderedItems = SortAndRemoveDuplicates(items, tolerance);

            RangeWithId previousItem = null;
            RangeWithId nextItem = null;
            foreach (var item in orderedItems)
            {
                // The closest preceding range is the one that ends deepest, which need not be the
                // last by Start.
                if ((tolerance.AreEqual(item.End, Start) || item.End < Start) && (previousItem == null || previousItem.End <= item.End))
                {
                    previousItem = item;
                }

                // Items come sorted by Start, so the first match is the closest following range.
                if (nextItem == null && (tolerance.AreEqual(item.Start, End) || item.Start > End))
                {
                    nextItem = item;
                }

                FlagOverlap(this, item);
            }

            if (previousItem != null && !tolerance.AreEqual(previousItem.End, Start))
            {
                AddIssue(previousItem, RangeIssueType.GapBefore);
            }

            if (nextItem != null && !tolerance.AreEqual(nextItem.Start, End))
            {
                AddIssue(nextItem, RangeIssueType.GapAfter);
            }
        }

        public override string ToString()
        {
            return $"{Id}: ({Start}-{End})";
        }

        /// <summary>
        /// Stores the issue with the other range; copies go to each duplicate with
        /// includeDuplicates false, so propagation stops after one level.
        /// </summary>
        private void AddIssue(RangeWithId item, RangeIssueType issue, bool includeDuplicates = true)
        {
            _issues.Add(new RangeIssue(item, issue));

            if (includeDuplicates)
            {
                foreach (var r in Duplicates)
                {
                    r.AddIssue(item, issue, false);
                }
            }
        }

        private void AddDuplicate(RangeWithId duplicate)
        {
            _duplicates.Add(duplicate);
        }

        /// <summary>
        /// Returns the kept, non-duplicate ranges keyed by Id; ToDictionary throws if two kept
        /// ranges share an Id. With fewer than two kept ranges, no overlap or gap checks run.
        /// </summary>
        public static Dictionary<Guid, RangeWithId> DetectOverlapsAndGaps(IEnumerable<RangeWithId> items, Tolerance tolerance)
        {
            var orderedItems = SortAndRemoveDuplicates(items, tolerance);
            if (orderedItems.Length > 1)
            {
                var count = orderedItems.Length;
                RangeWithId previousItem = null;

                var baseCollection = (IEnumerable<RangeWithId>) orderedItems;
                // Each pass takes the first remaining range as current, then narrows the rest to
                // the ranges after it.
                for (var currentIndex = 1; currentIndex <= count; currentIndex++)
                {
                    var currentItem = baseCollection.First();
                    baseCollection = orderedItems.Skip(currentIndex);

                    FlagGap(previousItem, currentItem);

                    // Scanning stops at the first later range that doesn't overlap, relying on
                    // Start order: once a range starts at or past current's End, so do the ones
                    // after it.
                    foreach (var nextItem in baseCollection)
                    {
                        var isNextOverlap = FlagOverlap(currentItem, nextItem);

                        if (!isNextOverlap)
                        {
                            break;
                        }
                    }

                    // previousItem keeps the range with the deepest End so far, so for 0-50, 10-20
                    // and 30-40 it stays 0-50 and no gap is flagged before 30-40.
                    if (previousItem == null || currentItem == null || previousItem.End <= currentItem.End)
                    {
                        previousItem = currentItem;
                    }
                }
            }

            return orderedItems.ToDictionary(x => x.Id);
        }

        private static void FlagGap(RangeWithId previous, RangeWithId current)
        {
            if (previous == null)
            {
                return;
            }

            // No tolerance here: any Start beyond the previous End, however small the difference,
            // counts as a gap, and both ranges are flagged.
            if (current.Start > previous.End)
            {
                previous.AddIssue(current, RangeIssueType.GapAfter);
                current.AddIssue(previous, RangeIssueType.GapBefore);
            }
        }

        private static bool FlagOverlap(RangeWithId a, RangeWithId b)
        {
            // Strict test without tolerance: ranges that only touch, like 0-10 and 10-20, do not
            // overlap.
            if (a.Start < b.End && b.Start < a.End)
            {
                a.AddIssue(b, RangeIssueType.Overlap);
                b.AddIssue(a, RangeIssueType.Overlap);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ranges whose Start and End both match within tolerance collapse into the first one seen.
        /// The others are attached to it as duplicates and left out of the result; each such pair
        /// is flagged TargetEqualToRange on both sides.
        /// </summary>
        private static RangeWithId[] SortAndRemoveDuplicates(IEnumerable<RangeWithId> items, Tolerance tolerance)
        {
            var comparer = new RangeWithIdComparer(tolerance);

            var list = new List<RangeWithId>();
            RangeWithId previous = null;

            var ordered = items.OrderBy(x => x, comparer);
            foreach (var current in ordered)
            {
                // Each range is compared only with the last kept one, so duplicates are found
                // among neighbours in sort order.
                if (previous != null && comparer.Compare(previous, current) == 0)
                {
                    previous.AddIssue(current, RangeIssueType.TargetEqualToRange);
                    current.AddIssue(previous, RangeIssueType.TargetEqualToRange);
                    previous.AddDuplicate(current);
                }
                else
                {
                    list.Add(current);
                    previous = current;
                }
            }

            return list.ToArray();
        }
    }
}
