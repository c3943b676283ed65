using System;
using System.Threading.Tasks;
using System.Globalization;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Jobs12
{
    [Collection(AppCollection.Name)]
    public class DetailsTests : ViewerTest
    {
        public DetailsTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task DetailsEditsAreSavedToTheImagery()
        {
            await _app.OpenNewImage();
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            await _app.Tap(await _app.ImageButton("description_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);

            await _app.Type("Imagery Name", "CORE-7");
            await _app.Type("End Depth", "2.5");
            await _app.WaitUntil(() =>
            {
                var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(imageryId).Result;
                return imagery.ImageryName == "CORE-7" && imagery.EndDepth == 2.5;
            });

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task LatitudeAndLongitudeShowWhatTheCaptureStored()
        {
            await _app.OpenNewImage("Outcrop", "Local Settings");
            var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(ViewerSteps.SelectedImage.ImageryId).Result;
            await _app.Tap(await _app.ImageButton("description_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);

            // The capture stores X = longitude, Y = latitude.
            var latitude = await _app.EntryAfter("Latitude");
            var longitude = await _app.EntryAfter("Longitude");
            await _app.WaitUntil(() => ActivityHost.Run(() => latitude.Text) == imagery.Y.Value.ToString(CultureInfo.CurrentCulture));
            Assert.Equal(imagery.X.Value.ToString(CultureInfo.CurrentCulture), ActivityHost.Run(() => longitude.Text));

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }
    }
}
