/*
 * Builds a three-value spectrum file with an ENVI header and saves it through the store against a
 * clone of the current target. It then opens the spectrum from the home list like any photo. The
 * plot values, the details pane and deletion from the options menu are checked in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store.Models;
using Pribevel.Tests.App;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class EnviTests : ViewerTest
    {
        public EnviTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task SpectralImageOpensAsItsPlotShowsDetailsAndDeletes()
        {
            // A spectrum saved through the store as PhotoTaker saves a NeoSpectra reading (the
            // scanner has no setting on screen), at the target the last photo moved on to.
            await _app.OpenNewImage();
            await _app.CloseViewer();
            // A new Guid keeps each run's file name unique in the data folder.
            var path = Path.Combine(_app.DataFolder, $"spectral-{Guid.NewGuid()}.dat");
            // The three floats are written as raw bytes by BitConverter. The header's data type 4
            // and byte order 0 describe 32-bit little-endian floats, with one wavelength for each
            // value.
            File.WriteAllBytes(path, new[] { 0.2f, 0.4f, 0.3f }.SelectMany(BitConverter.GetBytes).ToArray());
            var spectrum = new ENVIImageFile(path, new Dictionary<string, Dictionary<string, object>>
            {
                ["ENVI"] = new Dictionary<string, object> { ["data type"] = 4, ["byte order"] = 0, ["wavelength"] = new[] { 1350.0, 1400.0, 1450.0 } }
            });
            var target = Mvx.IoCProvider.Resolve<IProfileService>().UserSettings.Target.Clone();
            var saved = await ViewerSteps.Store.CreateLocalImageAsync(new CreateImageParameters { Image = spectrum, Target = target, MetaData = new LocalImageMetaData(spectrum.MetaData) });

            // The list shows it again once the home page reappears.
            await _app.Tap(await _app.ImageButton("folder_white_med.png"));
            await _app.Back();
            // The row is the Grid with gestures whose ImageItemViewModel carries the saved image
            // id.
            await _app.Tap(await _app.Shown<Grid>(g => (g.BindingContext as ImageItemViewModel)?.Id == saved.ImageId && g.GestureRecognizers.Any()));
            await _app.WaitUntil(() => _app.ShownPage is EnviPage);
            var plot = await _app.Shown<PlotView>();
            // The values are rounded to three places because the floats are widened to doubles.
            // For example, 0.2f reads back as about 0.2000000030, which rounds to 0.2.
            Assert.Equal(new[] { 0.2, 0.4, 0.3 }, ((LineSeries)plot.Model.Series[0]).Points.Select(p => Math.Round(p.Y, 3)));

            // Details open in the side pane.
            await _app.Tap(await _app.ImageButton("description_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuDetailsPage);
            await ViewerSteps.CloseMenu();

            // The menu's button deletes this photo.
            await _app.Tap(await _app.Shown<Button>(b => b.Command != null && b.Command == (_app.ShownPage.BindingContext as EnviViewModel)?.ToggleOptionsCommand));
            await _app.Tap("Delete Image");
            await _app.WaitUntil(() => ActivityHost.ShownAlert?.Contains("Delete") == true);
            ActivityHost.AnswerAlert("Delete");
            await _app.WaitUntil(() => _app.ShownPage is MainDetailPage);
            Assert.Null(await ViewerSteps.Store.GetLocalImageByIdAsync(saved.ImageId));
            _app.AssertNoErrors();
        }
    }
}
