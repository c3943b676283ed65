/*
 * Drives the image viewer through the app driver. It opens a new image and reads the canvas's
 * centre pixel during a repaint to check that the photo (red) is drawn. It then sends synthetic
 * Android touch events for a pinch, a one-finger drag and a double tap, and checks the content's
 * Scale and TranslationX after each. Pinch replays two-pointer event sequences and then waits for
 * the app to settle.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Drawables;
using Pribevel.Tests.App;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class ViewerTests : ViewerTest
    {
        public ViewerTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task ViewingShowsTheImageAndPinchAndDoubleTapZoomIt()
        {
            // The camera serves the device's images in turn: setting the folder again starts it at the first (red).
            ActivityHost.ImagesFolder = ActivityHost.ImagesFolder;
            var page = await _app.OpenNewImage();
            var view = await _app.Shown<SKRenderView>();

            // The canvas paints the photo: the centre pixel is the photo's colour.
            SKColor centre = default;
            var canvas = ActivityHost.Run(() => (SKCanvasView)view.Content);
            // The centre uses integer division, so a 400x800 surface is sampled at (200, 400).
            EventHandler<SKPaintSurfaceEventArgs> read = (s, e) => centre = e.Surface.Snapshot().PeekPixels().GetPixelColor(e.Info.Width / 2, e.Info.Height / 2);
            canvas.PaintSurface += read;
            ActivityHost.Run(() => canvas.InvalidateSurface());
            // The handler is removed after the repaint so that later paints leave centre
            // unchanged.
            canvas.PaintSurface -= read;
            Assert.True(centre.Red > 200 && centre.Green < 80 && centre.Blue < 80, "centre pixel " + centre + " " + ActivityHost.Run(() => $"{canvas.Width}x{canvas.Height} {view.Width}x{view.Height} {view.Content?.GetType()} page {page.Width}x{page.Height} parent {(view.Parent as VisualElement)?.Width}"));

            // Two fingers spread apart zoom in; one finger then pans the zoomed image; a double tap
            // zooms in further.
            await Pinch(view, (100, 200), (140, 200), (60, 200), (180, 200), (20, 200), (220, 200));
            // The fingers passed to Pinch start 40 apart (100 to 140), then move to 120 and 200
            // apart, which is a spread.
            var pinched = ActivityHost.Run(() => view.Content.Scale);
            Assert.True(pinched > 1, "scale after pinch " + pinched);

            // The drag moves left by 100 in x, so the pan should make TranslationX negative.
            await _app.Touch(view, (200, 200), (150, 180), (100, 160));
            Assert.True(ActivityHost.Run(() => view.Content.TranslationX) < 0);

            // Two Down/Up pairs at the same point form a double tap.
            foreach (var _ in new[] { 1, 2 })
            {
                ActivityHost.Touch(view, MotionEventActions.Down, 100, 100);
                ActivityHost.Touch(view, MotionEventActions.Up, 100, 100);
            }
            await _app.WaitUntil(() => ActivityHost.Run(() => view.Content.Scale) > pinched);

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        private async Task Pinch(VisualElement view, params (double X, double Y)[] points)
        {
            ActivityHost.Touch(view, MotionEventActions.Down, points[0].X, points[0].Y, 0);
            ActivityHost.Touch(view, MotionEventActions.PointerDown, points[1].X, points[1].Y, 1);
            // Moves go in pairs from index 2, with point i for pointer 0 and i+1 for pointer 1;
            // six points give i = 2 and 4.
            for (var i = 2; i + 1 < points.Length; i += 2)
            {
                ActivityHost.Touch(view, MotionEventActions.Move, points[i].X, points[i].Y, 0);
                ActivityHost.Touch(view, MotionEventActions.Move, points[i + 1].X, points[i + 1].Y, 1);
            }
            // Each finger lifts where its last Move left it.
            ActivityHost.Touch(view, MotionEventActions.PointerUp, points[^1].X, points[^1].Y, 1);
            ActivityHost.Touch(view, MotionEventActions.Up, points[^2].X, points[^2].Y, 0);
            await _app.Settle();
        }
    }
}
