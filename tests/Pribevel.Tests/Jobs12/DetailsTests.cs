using System;
using System.Globalization;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Jobs12
{
    [Collection(AppCollection.Name)]
    public class DetailsTests
    {
        private readonly AppDriver _app;

        public DetailsTests(AppDriver app) { _app = app; }

        [Fact]
        public void DetailsEditsAreSavedToTheImagery()
        {
            _app.OpenNewImage();
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            _app.Tap(_app.ImageButton("description_white.png"));
            _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);

            _app.Type("Imagery Name", "CORE-7");
            _app.Type("End Depth", "2.5");
            _app.WaitUntil(() =>
            {
                var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(imageryId).Result;
                return imagery.ImageryName == "CORE-7" && imagery.EndDepth == 2.5;
            });

            _app.CloseViewer();
            _app.AssertNoErrors();
        }

        [Fact]
        public void LatitudeAndLongitudeShowWhatTheCaptureStored()
        {
            _app.OpenNewImage("Outcrop", "Local Settings");
            var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(ViewerSteps.SelectedImage.ImageryId).Result;
            _app.Tap(_app.ImageButton("description_white.png"));
            _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);

            // The capture stores X = longitude, Y = latitude.
            _app.WaitUntil(() => ActivityHost.Run(() => _app.EntryAfter("Latitude").Text) == imagery.Y.Value.ToString(CultureInfo.CurrentCulture));
            Assert.Equal(imagery.X.Value.ToString(CultureInfo.CurrentCulture), ActivityHost.Run(() => _app.EntryAfter("Longitude").Text));

            _app.CloseViewer();
            _app.AssertNoErrors();
        }
    }
}
