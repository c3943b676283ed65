/*
 * SkiaSharp drawing contract: Draw paints onto a surface described by info, and RefreshRequested
 * asks the host to redraw.
 */
using System;
using Pribevel.Mobile.Core.ViewModels;
using SkiaSharp;

namespace Pribevel.Mobile.Core.Drawables
{
    public delegate void SelectedFeatureEventHandler(Guid? id);

    public interface IDrawable
    {
        bool HasContent { get; }
        void Draw(SKSurface surface, SKImageInfo info);
        event EventHandler RefreshRequested;
        void ForceRefresh();
    }
}
