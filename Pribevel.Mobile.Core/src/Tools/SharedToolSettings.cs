/*
 * Plain holder for the shared state, starting with no gesture active, no timestamp, zero offsets
 * and scale 1.
 */
using System;

namespace Pribevel.Mobile.Core.Tools
{
    public class SharedToolSettings : ISharedToolSettings
    {
        public bool IsPinching { get; set; }
        public bool IsPanning { get; set; }
        public bool IsTouching { get; set; }
        public DateTime? TimeStamp { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public double CurrentScale { get; set; }
        public double StartScale { get; set; }

        public SharedToolSettings()
        {
            IsPinching = false;
            IsPanning = false;
            IsTouching = false;
            TimeStamp = null;
            XOffset = 0;
            YOffset = 0;
            // Both scales start at 1 because the zoom code adds to or multiplies CurrentScale
            // instead of reading it from the content.
            CurrentScale = 1;
            StartScale = 1;
        }
    }
}
