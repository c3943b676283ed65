using System;
using System.Collections.Generic;
using MvvmCross;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Tests.App;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(AppCollection.Name)]
    public class ViewModelMessageTests
    {
        /// <summary>
        /// Selecting or clearing a mapping layer, a drawing layer or one of their features tells
        /// the image viewer through the event service; setting the same value again does not.
        /// </summary>
        [Fact]
        public void SelectableItems_PublishTheirSelectionChanges()
        {
            var events = Mvx.IoCProvider.Resolve<IEventService>();
            var subscriber = new object();
            var received = new List<object>();
            events.Subscribe<MappingImageTypeMessage>(subscriber, m => received.Add(m.MappingImageType));
            events.Subscribe<MappingFeatureTypeMessage>(subscriber, m => received.Add(m.MappingFeatureType));
            events.Subscribe<DrawingImageTypeMessage>(subscriber, m => received.Add(m.DrawingImageType));
            events.Subscribe<DrawingFeatureTypeMessage>(subscriber, m => received.Add(m.DrawingFeatureType));
            try
            {
                var mapping = new SelectableMappingImageTypeViewModel { Selected = false };
                var mappingFeature = new SelectableMappingFeatureTypeViewModel();
                var drawing = new SelectableDrawingImageTypeViewModel();
                var drawingFeature = new SelectableDrawingFeatureTypeViewModel();

                mapping.Selected = true;
                mapping.Selected = true;
                mappingFeature.Selected = true;
                drawing.Selected = true;
                drawingFeature.Selected = true;
                mapping.Selected = false;

                Assert.Equal(new object[] { mapping, mappingFeature, drawing, drawingFeature, mapping }, received);
                Assert.False(mapping.Selected);
            }
            finally
            {
                events.Unsubscribe(subscriber);
            }
        }

        [Fact]
        public void ImageItem_ActionsAreSentAsImageItemActionMessages()
        {
            var events = Mvx.IoCProvider.Resolve<IEventService>();
            var subscriber = new object();
            var received = new List<ImageItemActionMessage>();
            events.Subscribe<ImageItemActionMessage>(subscriber, received.Add);
            try
            {
                var image = new LocalImageModel { ImageId = Guid.NewGuid(), MimeType = "image/envi", Imagery = new LocalImageryModel() };
                var item = new ImageItemViewModel(events, image);

                item.ViewCommand.Execute(null);
                item.EditCommand.Execute(null);
                item.DeleteCommand.Execute(null);
                item.RetakeCommand.Execute(null);

                Assert.All(received, m => Assert.Equal((image.ImageId, "image/envi"), (m.Id, m.MimeType)));
                Assert.Equal(new[]
                {
                    ImageItemActionMessage.ItemAction.View,
                    ImageItemActionMessage.ItemAction.Edit,
                    ImageItemActionMessage.ItemAction.Delete,
                    ImageItemActionMessage.ItemAction.Retake,
                }, received.ConvertAll(m => m.Action));
            }
            finally
            {
                events.Unsubscribe(subscriber);
            }
        }
    }
}
