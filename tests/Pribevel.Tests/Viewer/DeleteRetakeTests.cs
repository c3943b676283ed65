/*
 * Drives the viewer's retake and delete paths through the running app. Each alert is found by its
 * button text and answered through Answer, then the store is polled until the change shows.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class DeleteRetakeTests : ViewerTest
    {
        public DeleteRetakeTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task DeleteAndRetakeFromTheViewersMenu()
        {
            // Retake: confirmed, the phone camera takes a new photo for the same imagery and the old one goes.
            var page = await _app.OpenNewImage();
            // Both ids are read before the retake, so they refer to the photo being replaced.
            var imageId = ViewerSteps.SelectedImage.ImageId;
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            await _app.Tap(await _app.ImageButton("camera_white.png"));
            await Answer("ReTake");
            await _app.WaitUntil(() => ViewerSteps.Store.GetLocalImageByIdAsync(imageId).Result == null);
            // Only images of the same imagery with no parent are counted. Assert.Single then
            // requires that the retake replaced the photo rather than adding a second one.
            var images = (await ViewerSteps.Store.GetAllLocalImagesAsync()).Where(i => i.Imagery?.Id == imageryId && i.ParentId == null).ToList();
            Assert.Single(images);

            // Delete: the menu's Delete Image, confirmed, removes the photo and closes the viewer.
            await _app.CloseViewer();
            page = await _app.OpenAgain(images.Single().ImageId);
            // The options button is the one bound to this viewer's ToggleOptionsCommand, and
            // buttons without a command are skipped.
            await _app.Tap(await _app.Shown<Button>(b => b.Command != null && b.Command == page.ViewModel.ToggleOptionsCommand));
            await _app.Tap("Delete Image");
            await Answer("Delete");
            await _app.WaitUntil(() => _app.ShownPage is MainDetailPage);
            Assert.Null(await ViewerSteps.Store.GetLocalImageByIdAsync(images.Single().ImageId));
            _app.AssertNoErrors();
        }

        private async Task Answer(string button)
        {
            // The null-conditional and == true keep the wait polling while no alert is shown.
            await _app.WaitUntil(() => ActivityHost.ShownAlert?.Contains(button) == true);
            ActivityHost.AnswerAlert(button);
            await _app.Settle();
        }
    }
}
