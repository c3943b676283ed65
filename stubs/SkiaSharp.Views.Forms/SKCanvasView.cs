// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: a Xamarin.Forms view painted with SkiaSharp.
// InvalidateSurface (and a new size) paints it at once: PaintSurface is raised with a raster
// SKSurface of the view's size, one pixel a unit, whenever the layout has given it a size.
using System;
using global::Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        readonly object drawing = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width);
            var height = (int)Math.Ceiling(Height);
            if (width <= 0 || height <= 0)
                return;

            lock (drawing)
            {
                var info = new SKImageInfo(width, height);
                using (var surface = SKSurface.Create(info))
                {
                    PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
