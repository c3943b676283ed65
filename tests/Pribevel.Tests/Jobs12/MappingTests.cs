using System;
using System.Linq;
using Android.App;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store.Extensions;
using Pribevel.Store.Metadata;
using Pribevel.Tests.App;
using SkiaSharp;
using Xunit;

namespace Pribevel.Tests.Jobs12
{
    [Collection(AppCollection.Name)]
    public class MappingTests
    {
        private readonly AppDriver _app;

        public MappingTests(AppDriver app) { _app = app; }

        [Fact]
        public void MappingPaintsCellsWithUndoRedoEraserAndClearAndComesBack()
        {
            var page = _app.OpenNewImage();
            var imageId = ViewerSteps.SelectedImage.ImageId;
            ChooseGranite();

            // A touch paints the centre cell green; undo takes it away, redo puts it back.
            _app.TouchCentre();
            _app.WaitUntil(() => Centre(page) == SKColors.Lime);
            _app.Tap(_app.ImageButton("undo_white.png"));
            _app.WaitUntil(() => Centre(page).Alpha == 0);
            _app.OpenMenu();
            _app.Tap(_app.ImageButton("redo_black.png"));
            _app.WaitUntil(() => Centre(page) == SKColors.Lime);

            // The mapping is a child image with its metadata, and shows again when the image is reopened.
            var child = ViewerSteps.Store.GetImageChildrenAsync(imageId).Result.Single();
            Assert.True(child.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));
            page = _app.OpenAgain(imageId);
            _app.Tap(_app.ImageButton("layers_white.png"));
            _app.Tap("Lithology");
            _app.WaitUntil(() => page.ViewModel.Drawable.LayerImage != null && Centre(page) == SKColors.Lime);

            // The eraser clears a cell; Clear All clears every cell.
            _app.Tap(_app.ImageButton("eraser.png"));
            _app.TouchCentre();
            _app.WaitUntil(() => Centre(page).Alpha == 0);
            _app.OpenMenu();
            _app.TapRow("Granite");
            _app.TouchCentre();
            _app.WaitUntil(() => Centre(page) == SKColors.Lime);
            _app.OpenMenu();
            _app.Tap("Clear All");
            _app.WaitUntil(() => Centre(page).Alpha == 0);

            _app.CloseViewer();
            _app.AssertNoErrors();
        }

        private void ChooseGranite()
        {
            _app.Tap(_app.ImageButton("layers_white.png"));
            _app.WaitUntil(() => _app.ShownPage is ImageMenuMappingPage);
            _app.Tap("Lithology");
            _app.TapRow("Granite");
        }

        // The colour of the mapping cell under the centre of the image.
        private static SKColor Centre(ImagePage page)
        {
            var layer = page.ViewModel.Drawable.LayerImage;
            if (layer == null)
                return SKColors.Transparent;
            using (var stream = layer.GetFullStreamAsync().Result)
            using (var bitmap = SKBitmap.Decode(stream))
                return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        }
    }
}
