/*
 * Holds a drawing layer's id, type, name and feature-type rows, and broadcasts itself through the
 * event service whenever its Selected flag actually changes.
 */
using System;
using System.Collections.Generic;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// A vector drawing layer and its feature types. A change of Selected is published as a
    /// DrawingImageTypeMessage.
    /// </summary>
    public class SelectableDrawingImageTypeViewModel : MvxNotifyPropertyChanged
    {
        public Guid Id { get; set; }

        public string ImageType { get; set; }

        public string Name { get; set; }

        public List<SelectableDrawingFeatureTypeViewModel> FeatureTypes { get; set; } = new List<SelectableDrawingFeatureTypeViewModel>();

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                // SetProperty returns true only when the value differs, so assigning the current
                // value publishes nothing; the service is resolved from the container at each
                // change.
                if (SetProperty(ref _selected, value))
                {
                    Mvx.IoCProvider.Resolve<IEventService>().Publish(new DrawingImageTypeMessage(this));
                }
            }
        }
    }
}
