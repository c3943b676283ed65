/*
 * Holds the options for adjusting an imagery target's depths: the target, an optional default
 * interval and previous target, and three flags, two of which default to true.
 */
using Pribevel.Utils;

namespace Pribevel.Store.Models
{
    public class AdjustTargetDepthSettings
    {
        public ImageryTarget Target { get; set; }
        public double? DefaultInterval { get; set; }
        public ImageryTarget PrevTarget { get; set; }
        public bool IncrementStartAndEndDepths { get; set; } = true;
        public bool IncrementUp { get; set; } = true;
        public bool MatchImageryTypeIntervalOverDefault { get; set; }
    }
}
