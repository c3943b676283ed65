/*
 * Edits an imagery's details page and checks both directions: typed fields reach the stored
 * imagery, and stored coordinates appear in the fields. Each test opens a fresh photo, taps the
 * details button and waits for ImageMenuDetailsPage. It then polls the store with WaitUntil,
 * because the stored values catch up only after the fields change.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Viewer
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
                // Both fields must be saved: the name as text, and End Depth as the number 2.5.
                return imagery.ImageryName == "CORE-7" && imagery.EndDepth == 2.5;
            });

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task LatitudeAndLongitudeShowWhatTheCaptureStored()
        {
            await _app.OpenNewImage("Outcrop", "Local Settings");
            // The imagery is read before the details page opens, so its X and Y are what the
            // capture stored.
            var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(ViewerSteps.SelectedImage.ImageryId).Result;
            await _app.Tap(await _app.ImageButton("description_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);

            // The capture stores X = longitude, Y = latitude.
            var latitude = await _app.EntryAfter("Latitude");
            var longitude = await _app.EntryAfter("Longitude");
            // The value is formatted with the current culture, as the entry shows it. The wait
            // covers the fields filling after the page appears, and once latitude matches,
            // longitude is read only once.
            await _app.WaitUntil(() => ActivityHost.Run(() => latitude.Text) == imagery.Y.Value.ToString(CultureInfo.CurrentCulture));
            Assert.Equal(imagery.X.Value.ToString(CultureInfo.CurrentCulture), ActivityHost.Run(() => longitude.Text));

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        /// <summary>
        /// SS-01 (512300.5, 7012400.25, 412) and 10 m due east, level, the camera 2 m from the face and
        /// 1.5 m up: the face is 8 m east of the station, 1.5 m above it.
        /// </summary>
        [Fact]
        public async Task CalculatorGivesTheCoordinatesFromAStationAndReadings()
        {
            await _app.OpenNewImage();
            var imageryId = ViewerSteps.SelectedImage.ImageryId;
            await _app.Tap(await _app.ImageButton("description_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);
            // The details page saves once, a second after it shows what it loaded; a user is slower.
            await Task.Delay(1500);
            await _app.Tap("Coordinate Calculator");
            await _app.Tap("Choose Survey Station");
            // Choosing SS-01 and going back returns to the calculator, where Find confirms that
            // the station is now shown.
            await _app.TapRow("SS-01");
            await _app.Back();
            await _app.Find("SS-01");

            await _app.Type("Distance", "10");
            await _app.Type("Azimuth", "90");
            await _app.Type("Inclination", "0");
            await _app.Type("Distance From Camera To Face", "2");
            await _app.Type("Camera Height Above Ground", "1.5");
            await _app.WaitUntil(() =>
            {
                var imagery = ViewerSteps.Store.GetLocalImageryByIdAsync(imageryId).Result;
                // Azimuth 90 with inclination 0 moves 10 m east. X is 512300.5 + 10 − 2 =
                // 512308.5, Y stays 7012400.25, and Z is 412 + 1.5 = 413.5.
                return imagery.X == 512308.5 && imagery.Y == 7012400.25 && imagery.Z == 413.5;
            });
            // The calculated X must also appear on screen, not only in the store.
            await _app.Find("512308.5");
            _app.AssertNoErrors();
        }
    }
}
