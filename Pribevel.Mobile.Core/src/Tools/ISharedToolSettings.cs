/*
 * State shared by the tools on one view: which gesture is active, when a pinch last changed, and
 * the committed offsets and scale.
 */
using System;
namespace Pribevel.Mobile.Core.Tools
{
    public interface ISharedToolSettings
    {
        bool IsPinching { get; set; }
        bool IsPanning { get; set; }
        bool IsTouching { get; set; }
        DateTime? TimeStamp { get; set; }
        double XOffset { get; set; }
        double YOffset { get; set; }
        double CurrentScale { get; set; }
        double StartScale { get; set; }
    }
}
