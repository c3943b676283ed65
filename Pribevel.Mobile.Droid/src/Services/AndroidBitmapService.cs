using System.IO;
using System.Threading.Tasks;
using Pribevel.Cameras.Mobile;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using SkiaSharp;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.AndroidBitmapService))]
namespace Pribevel.Mobile.Droid.Services
{
    /// <summary>
    /// Rotates and recompresses stored photos in place with SkiaSharp, rewriting the file on disk.
    /// </summary>
    public class AndroidBitmapService : IBitmapService
    {
        private readonly IExifService _exifService;

        public AndroidBitmapService()
        {
            _exifService = MvvmCross.Mvx.IoCProvider.Resolve<IExifService>();
        }

        /// <summary>
        /// Returns true only when the file was rewritten; false means the pixels were already in
        /// the wanted orientation and the file is untouched.
        /// </summary>
        public Task<bool> RotateBitmap(string filename, CameraOrientation orientation, int jpegCompressionQuality = 100)
        {
            var retVal = false;

            var flipHorizontal = false;
            var orientationRotation = 0;


            // At this point the bitmap is still in the "wrong" orientation, because that's how the camera
            // stores it, regardless of how the phone is rotated while taking a photo.  We need to transform to
            // get the right appearance.  There are two steps, which could potentially be done in either order:
            //
            // 1. Apply the transformation specified in the EXIF metadata.  This usually handles the situation
            // where the user holds the phone sideways as they take a photo, in order to get them to hold it the
            // right way, i.e. to fill the landscape-mode frame with a portrait-mode image subject, instead of
            // "filling" it with a picture of wall.
            // If some other app has processed the file, the manipulation may have already been done (correct), **or** it
            // may not have been done and the EXIF flags removed. We need to cater for scenarios where some other app
            // uses the android image editor. 
            // In either case, we then perform (2) - physically rotating the image - so that it appears correctly on the tablet.
            //
            // In the normal case, the camera is pointed towards the ground (landscape mode) and profile requires the
            // image to be oriented in portrait mode, so we always apply the (2) constant rotation:
            //
            //       /\   -       -
            //      /  \  ^       ^
            //     /    \ |~> 90 degs clockwise
            //    /      \|       |
            //                    |

            var applyingUndoTransform = _exifService.CheckIfUndoExifTransformRequired(filename, orientation, ref flipHorizontal, ref orientationRotation);

            // EXIF orientation is cleared before rewriting so viewers do not apply the rotation a
            // second time on top of the baked-in pixels.
            if (applyingUndoTransform)
            {
                // No longer required if we are in the undo transform case.

                _exifService.ClearOrientationAndPixelDimension(filename);
            }

            using (var skBitmap = SkiaSharp.SKBitmap.Decode(filename))
            {
                // A transform is needed when the pixel shape disagrees with the camera mode, e.g.
                // a 3000x4000 image for a landscape camera.
                var isTransformRequired =
                    (orientation == CameraOrientation.Landscape && skBitmap.Width < skBitmap.Height)
                    || (orientation == CameraOrientation.Portrait && skBitmap.Width > skBitmap.Height);

                if (applyingUndoTransform == false && isTransformRequired)
                {
                    // Exif transforms were not used to correct the image before this point.

                    applyingUndoTransform = true;
                    // With no EXIF hint, a fixed 90 degree turn brings the pixels to the shape the
                    // camera mode expects.
                    orientationRotation = 90;
                }


                // Shape already matches but EXIF asked for a turn in landscape mode: an extra 90
                // degrees keeps a second pass from undoing the first.
                if (isTransformRequired == false && applyingUndoTransform && orientation == CameraOrientation.Landscape)
                {
                    // Ensures that we don't mess up rotation when processing previously rotated images a second time.
                    orientationRotation += 90;
                }

                if (applyingUndoTransform)
                {
                    using (var finalBitmap = ImageHelper.TransformBitmap(skBitmap, orientationRotation, flipHorizontal))
                    {
                        // FileMode.Create truncates the source file, so the image must be fully
                        // decoded before this point.
                        using (var stream = new FileStream(filename, FileMode.Create))
                        using (var image = SkiaSharp.SKImage.FromBitmap(finalBitmap))
                        using (var data = image.Encode(SKEncodedImageFormat.Jpeg, jpegCompressionQuality))
                        {
                            data.SaveTo(stream);
                        }
                    }
                    retVal = true;
                }
            }

            return Task.FromResult(retVal);
        }

        /// <summary>
        /// Quality 100 or more leaves the file alone and returns false; lower values decode and
        /// overwrite it as JPEG.
        /// </summary>
        public Task<bool> CompressBitmap(string filename, int jpegCompressionQuality)
        {
            // Perform overwrite compression only when it does apply.
            if (jpegCompressionQuality < 100)
            {
                using (var skBitmap = SkiaSharp.SKBitmap.Decode(filename))
                using (var stream = new FileStream(filename, FileMode.Create))
                using (var image = SkiaSharp.SKImage.FromBitmap(skBitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, jpegCompressionQuality))
                {
                    data.SaveTo(stream);
                }

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
    }
}
