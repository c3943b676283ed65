/*
 * Paints lithology cells on an image's mapping layer and checks each edit by the colour of the
 * layer's centre pixel. Granite paints Lime, and an empty cell has alpha 0. Undo, redo, the eraser
 * and Clear All are each tried, and the mapping must reload when the image is reopened.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store.Extensions;
using Pribevel.Store.Metadata;
using Pribevel.Tests.App;
using SkiaSharp;
using Xunit;

namespace Pribevel.Tests.Viewer
{
    [Collection(AppCollection.Name)]
    public class MappingTests : ViewerTest
    {
        public MappingTests(AppDriver app) : base(app) { }

        [Fact]
        public async Task MappingPaintsCellsWithUndoRedoEraserAndClearAndComesBack()
        {
            var page = await _app.OpenNewImage();
            var imageId = ViewerSteps.SelectedImage.ImageId;
            await ChooseGranite();

            // A touch paints the centre cell green; undo takes it away, redo puts it back.
            await _app.TouchCentre();
            await _app.WaitUntil(() => Centre(page) == SKColors.Lime);
            await _app.Tap(await _app.ImageButton("undo_white.png"));
            await _app.WaitUntil(() => Centre(page).Alpha == 0);
            // Redo is reached by opening the menu first, where its button uses the black icon.
            await _app.OpenMenu();
            await _app.Tap(await _app.ImageButton("redo_black.png"));
            await _app.WaitUntil(() => Centre(page) == SKColors.Lime);

            // The mapping is a child image with its metadata, and shows again when the image is reopened.
            var child = ViewerSteps.Store.GetImageChildrenAsync(imageId).Result.Single();
            Assert.True(child.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));
            page = await _app.OpenAgain(imageId);
            await _app.Tap(await _app.ImageButton("layers_white.png"));
            await _app.Tap("Lithology");
            // After reopening, the layer can still be null, so the wait needs both a layer and a
            // Lime centre.
            await _app.WaitUntil(() => page.ViewModel.Drawable.LayerImage != null && Centre(page) == SKColors.Lime);

            // The eraser clears a cell; Clear All clears every cell.
            await _app.Tap(await _app.ImageButton("eraser.png"));
            await _app.TouchCentre();
            await _app.WaitUntil(() => Centre(page).Alpha == 0);
            await _app.OpenMenu();
            // Granite is chosen again after the eraser, so the next touch paints instead of
            // erasing.
            await _app.TapRow("Granite");
            await _app.TouchCentre();
            await _app.WaitUntil(() => Centre(page) == SKColors.Lime);
            await _app.OpenMenu();
            await _app.Tap("Clear All");
            await _app.WaitUntil(() => Centre(page).Alpha == 0);

            await _app.CloseViewer();
            _app.AssertNoErrors();
        }

        private async Task ChooseGranite()
        {
            await _app.Tap(await _app.ImageButton("layers_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is ImageMenuMappingPage);
            await _app.Tap("Lithology");
            await _app.TapRow("Granite");
        }

        // The colour of the mapping cell under the centre of the image.
        private static SKColor Centre(ImagePage page)
        {
            var layer = page.ViewModel.Drawable.LayerImage;
            // With no layer yet, Transparent (alpha 0) counts as an empty cell.
            if (layer == null)
                return SKColors.Transparent;
            // The call blocks on the stream because it runs inside WaitUntil's synchronous
            // predicate. The whole layer is decoded, and then its middle pixel is read.
            using (var stream = layer.GetFullStreamAsync().Result)
            using (var bitmap = SKBitmap.Decode(stream))
                return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        }
    }
}
