using System.Threading.Tasks;
using Android.Graphics;
using SkiaSharp;

namespace Pribevel.Mobile.Droid
{
    /// <summary>
    /// Bitmap work shared by the Android services and renderers: turning a decoded photo upright and
    /// loading a photo scaled down for display (bounds first, then a power-of-two sample size, as in
    /// developer.android.com/topic/performance/graphics/load-bitmap).
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Returns a new bitmap mirrored left to right when asked and then turned clockwise by the
        /// rotation (0, 90, 180 or 270; the sides swap for 90 and 270), the order in which the EXIF
        /// orientations pair a flip with a turn. The caller disposes it.
        /// </summary>
        public static SKBitmap TransformBitmap(SKBitmap source, int rotationDegrees, bool flipHorizontal)
        {
            var rotation = ((rotationDegrees % 360) + 360) % 360;
            var swapSides = rotation == 90 || rotation == 270;
            var width = swapSides ? source.Height : source.Width;
            var height = swapSides ? source.Width : source.Height;

            var result = new SKBitmap(width, height, source.ColorType, source.AlphaType);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees(rotation);
                if (flipHorizontal)
                {
                    canvas.Scale(-1, 1);
                }
                canvas.Translate(-source.Width / 2f, -source.Height / 2f);
                canvas.DrawBitmap(source, 0, 0);
            }
            return result;
        }

        public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string path, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeFileAsync(path, options);

            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;
            return await BitmapFactory.DecodeFileAsync(path, options);
        }

        public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(byte[] data, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length, options);

            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;
            return await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length, options);
        }

        /// <summary>
        /// The largest power of two that keeps both sides at least as large as asked.
        /// </summary>
        static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            var inSampleSize = 1;
            if (options.OutHeight > reqHeight || options.OutWidth > reqWidth)
            {
                var halfHeight = options.OutHeight / 2;
                var halfWidth = options.OutWidth / 2;
                while (halfHeight / inSampleSize >= reqHeight && halfWidth / inSampleSize >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }
    }
}
