/*
 * Shows a spinner until the bound drawable reports content, then a Skia canvas that the drawable
 * paints itself. The view subscribes to the current drawable's RefreshRequested. Each refresh
 * switches between spinner and canvas when the content state changes. While there is content, it
 * also asks the canvas to repaint, which calls back into the drawable's Draw.
 */
using Pribevel.Mobile.Core.Drawables;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    public class SKRenderView : ContentView
    {
        private readonly SKCanvasView _CanvasView;
        /// <summary>
        /// Tracks whether the canvas is the current content, so the swap happens only when
        /// HasContent changes, not on every refresh.
        /// </summary>
        private bool _ShowingContent;

        public static readonly BindableProperty DrawableProperty = BindableProperty.Create(
            "Drawable", typeof(IDrawable), typeof(SKRenderView), default(IDrawable),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var display = (SKRenderView)bindable;
                display.OnDrawableChanged((IDrawable)oldValue, (IDrawable)newValue);
            });

        public IDrawable Drawable
        {
            get { return (IDrawable)GetValue(DrawableProperty); }
            set { SetValue(DrawableProperty, value); }
        }

        private void OnDrawableChanged(IDrawable currentDrawable, IDrawable newDrawable)
        {
            if (currentDrawable != newDrawable)
            {
                // The old drawable is unsubscribed so its later refreshes no longer repaint this
                // view.
                if (currentDrawable != null)
                {
                    currentDrawable.RefreshRequested -= OnDrawableRefreshRequested;
                }
                if (newDrawable != null)
                {
                    newDrawable.RefreshRequested += OnDrawableRefreshRequested;
                }
                // The spinner or canvas choice is brought in line with the new drawable, and the
                // canvas is redrawn when there is content.
                OnDrawableRefreshRequested(this, EventArgs.Empty);
            }
        }

        public SKRenderView()
        {
            // One canvas is created and reused for every drawable, so the paint handler is
            // attached only once.
            _CanvasView = new SKCanvasView();
            _CanvasView.PaintSurface += OnPaintSurface;
            ShowLoading();
        }

        private void OnDrawableRefreshRequested(object sender, EventArgs e)
        {
            if (_ShowingContent != (Drawable?.HasContent ?? false))
            {
                if (Drawable?.HasContent ?? false)
                {
                    ShowCanvas();
                }
                else
                {
                    ShowLoading();
                }
            }
            if (Drawable?.HasContent ?? false)
            {
                // Invalidation schedules PaintSurface, which hands the surface to the drawable's
                // Draw.
                _CanvasView.InvalidateSurface();
            }
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            Drawable?.Draw(e.Surface, e.Info);
        }

        private void ShowCanvas()
        {
            Content = _CanvasView;
            _ShowingContent = true;
        }

        private void ShowLoading()
        {
            // A new spinner is created each time the view switches back to loading.
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromHex("#ec008c")
            };
            _ShowingContent = false;
        }

    }
}
