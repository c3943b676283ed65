using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Effects;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store.Metadata;
using MvvmCross;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Drawables
{
    /// <summary>
    /// Holds the two draggable points of the image scale, moves them on touch and saves them with
    /// the ruler length as the image's scale metadata.
    /// </summary>
    public class TouchHelperImageScale
    {
        private readonly ISelectedImageService _selectedImageService;

        private ImageScaleMetadata _Metadata;
        private double _AspectRatio = 1;

        public Scale Scale { get; private set; }

        public TouchHelperImageScale()
        {
            _selectedImageService = Mvx.IoCProvider.Resolve<ISelectedImageService>();
        }

        /// <summary>
        /// Places the points at the stored references, or across the middle of the image when
        /// fewer than two are stored. A stored ruler length of zero or less falls back to the
        /// default.
        /// </summary>
        public void LoadData(ImageScaleMetadata scale, double defaultRulerLength, double imagePixelWidth, double imagePixelHeight, double aspectRatio)
        {
            _Metadata = scale ?? new ImageScaleMetadata();
            _AspectRatio = aspectRatio > 0 ? aspectRatio : (imagePixelHeight > 0 ? imagePixelWidth / imagePixelHeight : 1);

            var references = _Metadata.References?.Count == 2
                ? _Metadata.References
                : new List<ImageScaleMetadata.Reference>
                {
                    new ImageScaleMetadata.Reference { X = 0.25, Y = 0.5 },
                    new ImageScaleMetadata.Reference { X = 0.75, Y = 0.5 },
                };

            Scale = new Scale
            {
                Point1 = new ScalePoint { NormalisedX = references[0].X, NormalisedY = references[0].Y },
                Point2 = new ScalePoint { NormalisedX = references[1].X, NormalisedY = references[1].Y },
                RulerLength = _Metadata.RulerLength > 0 ? _Metadata.RulerLength : defaultRulerLength,
            };
            Scale.UpdateWorldScale();
        }

        /// <summary>
        /// A press within the highlight radius of a point picks it up, a move drags it (kept
        /// inside the image), and a release puts it down.
        /// </summary>
        public void HandleScaleInteraction(TouchActionType touchActionType, Point? normalisedPoint)
        {
            if (Scale == null || !normalisedPoint.HasValue)
            {
                return;
            }

            var point = normalisedPoint.Value;
            switch (touchActionType)
            {
                case TouchActionType.Pressed:
                    var nearest = new[] { Scale.Point1, Scale.Point2 }
                        .OrderBy(p => DisplayDistance(p, point))
                        .First();
                    nearest.CanMove = DisplayDistance(nearest, point) <= ScalePoint.NormalisedHighlightRadius * Math.Sqrt(_AspectRatio * _AspectRatio + 1);
                    break;
                case TouchActionType.Moved:
                    var moving = Scale.Point1.CanMove ? Scale.Point1 : Scale.Point2.CanMove ? Scale.Point2 : null;
                    if (moving != null)
                    {
                        moving.NormalisedX = Math.Min(1, Math.Max(0, point.X));
                        moving.NormalisedY = Math.Min(1, Math.Max(0, point.Y));
                        Scale.UpdateWorldScale();
                    }
                    break;
                default:
                    Scale.Point1.CanMove = false;
                    Scale.Point2.CanMove = false;
                    break;
            }
        }

        public void UpdateWorldScale()
        {
            Scale?.UpdateWorldScale();
        }

        /// <summary>
        /// Writes the points and ruler length into the image's scale metadata and saves the image.
        /// </summary>
        public async Task SaveAsync()
        {
            if (Scale == null)
            {
                return;
            }

            _Metadata.RulerLength = Scale.RulerLength;
            _Metadata.AspectRatio = _AspectRatio;
            _Metadata.References = new List<ImageScaleMetadata.Reference>
            {
                new ImageScaleMetadata.Reference { X = Scale.Point1.NormalisedX, Y = Scale.Point1.NormalisedY, WX = Scale.Point1.RealWorldX, WY = Scale.Point1.RealWorldY },
                new ImageScaleMetadata.Reference { X = Scale.Point2.NormalisedX, Y = Scale.Point2.NormalisedY, WX = Scale.Point2.RealWorldX, WY = Scale.Point2.RealWorldY },
            };

            await _selectedImageService.UpdateMetaDataAsync(_Metadata, ImageScaleMetadataSerializer.Current, false);
            await _selectedImageService.SaveAsync();
        }

        /// <summary>
        /// Distance in units of the displayed image's height, so both axes count alike.
        /// </summary>
        private double DisplayDistance(ScalePoint scalePoint, Point point)
        {
            return Math.Sqrt(Math.Pow((scalePoint.NormalisedX - point.X) * _AspectRatio, 2) + Math.Pow(scalePoint.NormalisedY - point.Y, 2));
        }
    }
}
