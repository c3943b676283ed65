// Stand-in for Xamarin.Forms.Platform.Android's image source handlers: file, stream and uri sources decoded
// to a Bitmap (SkiaSharp underneath).
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;

namespace Xamarin.Forms.Platform.Android
{
    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }

    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            // A file that is not on disk gives a null bitmap in this stub. Xamarin.Forms then
            // loads the drawable resource of that name from the context's resources.
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? Task.FromResult<Bitmap>(null) : BitmapFactory.DecodeFileAsync(file);
        }
    }

    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
            => StreamDecoder.DecodeAsync(imagesource as IStreamImageSource, cancelationToken);
    }

    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
            => StreamDecoder.DecodeAsync(imagesource as IStreamImageSource, cancelationToken);
    }

    static class StreamDecoder
    {
        public static async Task<Bitmap> DecodeAsync(IStreamImageSource source, CancellationToken cancellationToken)
        {
            if (source == null)
                return null;
            using (var stream = await source.GetStreamAsync(cancellationToken).ConfigureAwait(false))
                return stream == null ? null : await BitmapFactory.DecodeStreamAsync(stream).ConfigureAwait(false);
        }
    }
}
