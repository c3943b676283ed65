/*
 * Records one problem found for a range: its kind and the other range involved.
 */
using System;

namespace Pribevel.Utils.Measurement
{
    public class RangeIssue
    {
        public RangeIssueType Type { get; }
        public RangeWithId Value { get; }

        public RangeIssue(RangeWithId value, RangeIssueType type)
        {
            Type = type;
            Value = value;
        }
    }
}
