using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store.Metadata;
using Pribevel.Tests.App;
using Xunit;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class ScaleTests : ViewerTest
    {
        public ScaleTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task ScaleRulerIsDraggedMeasuredCalibratedAndComesBack()
        {
            var page = await _app.OpenNewImage();
            var imageId = ViewerSteps.SelectedImage.ImageId;
            // The scale options go to the side menu, which the scale button leaves closed.
            var view = await _app.Shown<SKRenderView>();
            await _app.Tap(await _app.ImageButton("linear_scale_white.png"));
            await _app.WaitUntil(() => page.ViewModel.Drawable.Scale != null);
            await _app.OpenMenu();
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuScalePage);
            // The ruler as first shown is stored, so Calibrate and Calculate can use it undragged.
            await _app.WaitUntil(() => Scale()?.References?.Count == 2);

            // The first ruler point (a quarter across, half down) is dragged left.
            var (x, y) = ViewPoint(page, view, 0.25, 0.5);
            await _app.Touch(view, (x, y), (x - 10, y), (x - 20, y));
            await _app.WaitUntil(() => Scale()?.References?[0].X < 0.24);

            // A manual ruler length is saved with the points.
            var entries = ActivityHost.Run(() => _app.Shown().OfType<NumericEntry>().ToList());
            ActivityHost.TypeText(entries[0], "500");
            await _app.WaitUntil(() => Scale()?.RulerLength == 500);

            // Calibration (ruler length and face distance) goes to the global settings; the length
            // calculated at that face distance is the calibrated one.
            await _app.Tap(await _app.Shown<Xamarin.Forms.RadioButton>(r => r.Content as string == "Calibrate using camera FOV, face distance and ruler length"));
            ActivityHost.TypeText(entries[3], "300");
            ActivityHost.TypeText(entries[4], "2");
            var manager = Mvx.IoCProvider.Resolve<IProfileService>().Manager;
            await _app.WaitUntil(() => manager.GetGlobalSettingsAsync().Result.CameraFOVCalibrationFaceDistance == 2 && Scale()?.RulerLength == 300);
            await _app.Tap(await _app.Shown<Xamarin.Forms.RadioButton>(r => r.Content as string == "Calculate ruler length from face distance and calibrated camera FOV"));
            ActivityHost.TypeText(entries[1], "4");
            await _app.WaitUntil(() => Math.Abs(Scale()?.RulerLength - 600 ?? 1) < 0.001);

            // Opened again, the ruler shows where it was left.
            page = await _app.OpenAgain(imageId);
            await _app.Tap(await _app.ImageButton("linear_scale_white.png"));
            await _app.WaitUntil(() => page.ViewModel.Drawable.Scale?.Point1.NormalisedX < 0.24 && Math.Abs(page.ViewModel.Drawable.Scale.RulerLength - 600) < 0.001);

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        private static ImageScaleMetadata Scale() =>
            ViewerSteps.SelectedImage.GetMetaDataAsync(ImageScaleMetadataSerializer.Current).Result;

        // The view point over a point of the image given as fractions of its size.
        private static (double X, double Y) ViewPoint(ImagePage page, SKRenderView view, double fx, double fy) => ActivityHost.Run(() =>
        {
            var drawable = page.ViewModel.Drawable;
            var (w, h) = (view.Width, view.Height);
            var centre = drawable.GetNormalisedPoint(new Xamarin.Forms.Point(w / 2, h / 2), w, h, 0, 0, 1).Value;
            var step = drawable.GetNormalisedPoint(new Xamarin.Forms.Point(w / 2 + 10, h / 2 + 10), w, h, 0, 0, 1).Value;
            return (w / 2 + (fx - centre.X) / (step.X - centre.X) * 10, h / 2 + (fy - centre.Y) / (step.Y - centre.Y) * 10);
        });
    }
}
