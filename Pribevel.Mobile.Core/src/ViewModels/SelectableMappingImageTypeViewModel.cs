using System;
using System.Collections.Generic;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.ViewModels;
using SkiaSharp;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// A mapping layer: a grid of Rows by Columns painted with its feature types. A change of
    /// Selected is published as a MappingImageTypeMessage.
    /// </summary>
    public class SelectableMappingImageTypeViewModel : MvxNotifyPropertyChanged
    {
        public Guid Id { get; set; }

        public string ImageType { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        public string Name { get; set; }

        public List<SelectableMappingFeatureTypeViewModel> FeatureTypes { get; set; } = new List<SelectableMappingFeatureTypeViewModel>();

        /// <summary>
        /// The eraser of this layer: it paints cells transparent.
        /// </summary>
        public SelectableMappingFeatureTypeViewModel EraseType { get; } = new SelectableMappingFeatureTypeViewModel
        {
            Id = Guid.NewGuid(),
            Name = "Eraser",
            Colour = SKColor.Empty,
        };

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (SetProperty(ref _selected, value))
                {
                    Mvx.IoCProvider.Resolve<IEventService>().Publish(new MappingImageTypeMessage(this));
                }
            }
        }
    }
}
