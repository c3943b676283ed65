/*
 * Draws a Vein feature as a stroke on the image and reopens the image to see it loaded again. It
 * then selects the feature with a long press and deletes it, checking the store after each step.
 */
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xunit;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class DrawingTests : ViewerTest
    {
        public DrawingTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task DrawnFeaturesAreSavedComeBackAndTheSelectedOneIsDeleted()
        {
            var page = await _app.OpenNewImage();
            var imageId = ViewerSteps.SelectedImage.ImageId;
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            await OpenStructures();
            await _app.TapRow("Vein");

            var view = await _app.Shown<SKRenderView>();
            // Four touch points along the horizontal centre line, from 30% to 70% of the width,
            // make one stroke. The store should then hold exactly one feature for the imagery.
            await _app.Touch(view, (view.Width * 0.3, view.Height / 2), (view.Width * 0.4, view.Height / 2), (view.Width * 0.55, view.Height / 2), (view.Width * 0.7, view.Height / 2));
            await _app.WaitUntil(() => ViewerSteps.Store.GetLocalFeaturesByImageryAsync(imageryId).Result.Count() == 1);

            // Opened again, the feature is drawn; with no feature type chosen a long press selects it.
            page = await _app.OpenAgain(imageId);
            await OpenStructures();
            await _app.WaitUntil(() => page.ViewModel.Drawable.Features?.Count() == 1);
            await ViewerSteps.CloseMenu();
            view = await _app.Shown<SKRenderView>();
            // The touch stays down until CanDelete turns true, which makes it a long press. The
            // centre, at 50% of the width, lies on the stroke drawn earlier.
            ActivityHost.Touch(view, MotionEventActions.Down, view.Width / 2, view.Height / 2);
            await _app.WaitUntil(() => page.ViewModel.CanDelete);
            ActivityHost.Touch(view, MotionEventActions.Up, view.Width / 2, view.Height / 2);
            await _app.Tap(await _app.ImageButton("delete_white.png"));
            // Deleting the selected feature leaves the imagery with no features at all.
            await _app.WaitUntil(() => !ViewerSteps.Store.GetLocalFeaturesByImageryAsync(imageryId).Result.Any());

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        /// <summary>
        /// Opens the mapping menu's Structures list, where feature types such as Vein appear as
        /// rows.
        /// </summary>
        private async Task OpenStructures()
        {
            await _app.Tap(await _app.ImageButton("layers_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuMappingPage);
            await _app.Tap("Structures");
        }
    }
}
