using System;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.ViewModels;
using SkiaSharp;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// A paint colour of a mapping layer. A change of Selected is published as a
    /// MappingFeatureTypeMessage.
    /// </summary>
    public class SelectableMappingFeatureTypeViewModel : MvxNotifyPropertyChanged
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public SKColor Colour { get; set; }

        /// <summary>
        /// The colour as "#RRGGBB".
        /// </summary>
        public string ColourString => $"#{Colour.Red:X2}{Colour.Green:X2}{Colour.Blue:X2}";

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (SetProperty(ref _selected, value))
                {
                    Mvx.IoCProvider.Resolve<IEventService>().Publish(new MappingFeatureTypeMessage(this));
                }
            }
        }
    }
}
