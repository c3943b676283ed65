using System.Linq;
using Android.App;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xunit;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Jobs12
{
    [Collection(AppCollection.Name)]
    public class DrawingTests
    {
        private readonly AppDriver _app;

        public DrawingTests(AppDriver app) { _app = app; }

        [Fact]
        public void DrawnFeaturesAreSavedComeBackAndTheSelectedOneIsDeleted()
        {
            var page = _app.OpenNewImage();
            var imageId = ViewerSteps.SelectedImage.ImageId;
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            OpenStructures();
            _app.TapRow("Vein");

            var view = _app.Shown<SKRenderView>();
            _app.Touch(view, (view.Width * 0.3, view.Height / 2), (view.Width * 0.4, view.Height / 2), (view.Width * 0.55, view.Height / 2), (view.Width * 0.7, view.Height / 2));
            _app.WaitUntil(() => ViewerSteps.Store.GetLocalFeaturesByImageryAsync(imageryId).Result.Count() == 1);

            // Opened again, the feature is drawn; with no feature type chosen a long press selects it.
            page = _app.OpenAgain(imageId);
            OpenStructures();
            _app.WaitUntil(() => page.ViewModel.Drawable.Features?.Count() == 1);
            ViewerSteps.CloseMenu();
            view = _app.Shown<SKRenderView>();
            ActivityHost.Touch(view, MotionEventActions.Down, view.Width / 2, view.Height / 2);
            _app.WaitUntil(() => page.ViewModel.CanDelete);
            ActivityHost.Touch(view, MotionEventActions.Up, view.Width / 2, view.Height / 2);
            _app.Tap(_app.ImageButton("delete_white.png"));
            _app.WaitUntil(() => !ViewerSteps.Store.GetLocalFeaturesByImageryAsync(imageryId).Result.Any());

            _app.CloseViewer();
            _app.AssertNoErrors();
        }

        private void OpenStructures()
        {
            _app.Tap(_app.ImageButton("layers_white.png"));
            _app.WaitUntil(() => _app.ShownPage is ImageMenuMappingPage);
            _app.Tap("Structures");
        }
    }
}
