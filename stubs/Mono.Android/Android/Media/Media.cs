// Stand-in for Android.Media (Mono.Android): the shutter sound (no speaker here: nothing is played) and
// the ImageReader that receives the camera's JPEG frames.
using System.Collections.Concurrent;
using Android.OS;

namespace Android.Media
{
    public enum MediaActionSoundType
    {
        ShutterClick = 0
    }

    public class MediaActionSound : Java.Lang.Object
    {
        public void Load(MediaActionSoundType soundName)
        {
        }

        public void Play(MediaActionSoundType soundName)
        {
        }

        public void Release()
        {
        }
    }

    public class ImageReader : Java.Lang.Object
    {
        readonly ConcurrentQueue<byte[]> frames = new ConcurrentQueue<byte[]>();
        IOnImageAvailableListener listener;
        Handler handler;

        /// <summary>
        /// Frames are queued without limit and nothing enforces MaxImages, unlike Android, where
        /// acquiring more than maxImages open images throws.
        /// </summary>
        ImageReader(int width, int height, Android.Graphics.ImageFormatType format, int maxImages)
        {
            Width = width;
            Height = height;
            ImageFormat = format;
            MaxImages = maxImages;
            Surface = new Android.Views.Surface(Receive);
        }

        public static ImageReader NewInstance(int width, int height, Android.Graphics.ImageFormatType format, int maxImages) => new ImageReader(width, height, format, maxImages);

        public int Width { get; }
        public int Height { get; }
        public Android.Graphics.ImageFormatType ImageFormat { get; }
        public int MaxImages { get; }
        public Android.Views.Surface Surface { get; }

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            this.listener = listener;
            this.handler = handler;
        }

        public Image AcquireLatestImage()
        {
            byte[] last = null;
            while (frames.TryDequeue(out var frame))
                last = frame;
            return last == null ? null : new Image(last, Width, Height);
        }

        public Image AcquireNextImage() => frames.TryDequeue(out var frame) ? new Image(frame, Width, Height) : null;

        public void Close()
        {
        }

        void Receive(byte[] jpeg)
        {
            frames.Enqueue(jpeg);
            var target = listener;
            if (target != null)
                (handler ?? new Handler(Looper.MainLooper)).Post(() => target.OnImageAvailable(this));
        }

        public interface IOnImageAvailableListener : Android.Runtime.IJavaObject
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    public class Image : Java.Lang.Object
    {
        readonly Plane[] planes;

        internal Image(byte[] jpeg, int width, int height)
        {
            planes = new[] { new Plane(jpeg) };
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public Android.Graphics.ImageFormatType Format => Android.Graphics.ImageFormatType.Jpeg;

        public Plane[] GetPlanes() => planes;

        public void Close()
        {
        }

        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] data)
            {
                Buffer = new Java.Nio.ByteBuffer(data);
            }

            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }
}

namespace Android.Media.Session
{
    public enum PlaybackStateCode
    {
        None = 0,
        Stopped = 1,
        Paused = 2
    }
}
