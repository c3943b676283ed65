/*
 * Shows a Forms SfImage on Android as a native ImageView whose bitmap is loaded off the UI thread.
 * Attaching an element or changing Source picks a loader by source type, loads on a thread-pool
 * task, and posts the bitmap to the main looper, dropping results a newer request has superseded.
 * Aspect changes map to Android scale types. The store-database handler decodes thumbnails scaled
 * down, retrying when memory runs short.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Core.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Widget.ImageView;
using Bitmap = Android.Graphics.Bitmap;
using Image = Xamarin.Forms.Image;
using Resources = Android.Content.Res.Resources;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Pribevel.Mobile.Core.SfImage), typeof(Pribevel.Mobile.Droid.Helper.SfImageRenderer))]
namespace Pribevel.Mobile.Droid.Helper
{
    [Preserve(AllMembers = true)]
    internal class SfImageRenderer : ViewRenderer<SfImage, ImageView>
    {
        /// <summary>
        /// Main-looper handler through which loaded bitmaps reach the ImageView, which must be
        /// touched on the UI thread; Dispose nulls it, hence the null-conditional post.
        /// </summary>
        Handler mainHandler;
        /// <summary>
        /// Counts load requests; a load applies its bitmap only if its captured value still
        /// matches, e.g. with Source changed twice the loads get 1 and 2, and if load 1 ends last
        /// its check 1 == 2 fails.
        /// </summary>
        int loadVersion;
        #region Constructor

        private ImageView NativeImage { get; set; }
        public SfImageRenderer() : base()
        {
            AutoPackage = false;
            mainHandler = new Handler(Looper.MainLooper);
        }

        /// <summary>
        /// A new ImageView is built per attached element and set as Control before loading starts,
        /// since the posted update skips work while Control is null; a null NewElement is ignored.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SfImage> e)
        {
            if (e.NewElement != null)
            {
                NativeImage = new ImageView(Context) { DrawingCacheEnabled = true };
                SetNativeControl(NativeImage);
                SetImageSourceToNativeView();
                UpdateAspect();
            }
        }

        #endregion

        #region Override Methods

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Source and Aspect are handled here without the base call; every other property goes
            // to the base renderer.
            if (e.PropertyName == "Source")
            {
                SetImageSourceToNativeView();
            }
            else if (e.PropertyName == Image.AspectProperty.PropertyName)
            {
                UpdateAspect();
            }
            else
                base.OnElementPropertyChanged(sender, e);
        }

        private void UpdateAspect()
        {
            if (Element == null || NativeImage == null)
                return;

            ScaleType aspect = GetScaleType(Element.Aspect);
            NativeImage.SetScaleType(aspect);
        }

        /// <summary>
        /// Returns null for no source or an unmatched source type; that null is still posted and
        /// passed to SetImageBitmap.
        /// </summary>
        private async Task<Bitmap> GetBitMapImageFromSource()
        {

            if (Element.Source == null)
                return null;

            var imageSourceHandler = GetHandler(Element.Source);
            if (imageSourceHandler != null)
            {

                var returnValue = await imageSourceHandler.LoadImageAsync(Element.Source, NativeImage.Context);
                imageSourceHandler = null;
                return returnValue;
            }

            imageSourceHandler = null;

            return null;
        }

        private void SetImageSourceToNativeView()
        {
            var version = ++loadVersion;
            Task.Run(async () =>
            {
                var bitmapimage = await GetBitMapImageFromSource();

                try
                {
                    Java.Lang.Runnable myRunnable = new Java.Lang.Runnable(() =>
                    {
                        // Control is null once the renderer is torn down; a version mismatch means
                        // a newer load has started.
                        if (Control != null && version == loadVersion)
                        {
                            try
                            {
                                // After the bitmap is set the element is told its native size
                                // changed so Forms measures it again.
                                Control.SetImageBitmap(bitmapimage);
                                ((IVisualElementController)this.Element).NativeSizeChanged();
                            }
                            catch (System.ObjectDisposedException)
                            {
                            }
                            finally
                            {
                                bitmapimage = null;
                            }
                        }
                    });

                    this.mainHandler?.Post(myRunnable);
                }
                catch (System.ObjectDisposedException)
                {
                }
            });
        }


        /// <summary>
        /// Each supported type gets a fresh handler; any other type yields null, so the load result
        /// is null.
        /// </summary>
        private IImageSourceHandler GetHandler(ImageSource source)
        {
            IImageSourceHandler returnValue = null;
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }
            else if (source is StoreDatabaseImageSource)
            {
                returnValue = new StoreDatabaseImageSourceHandler();
            }

            return returnValue;
        }


        /// <summary>
        /// Fill stretches ignoring the ratio, AspectFill covers the view and crops, AspectFit and
        /// any unlisted value fit inside, centred.
        /// </summary>
        public ScaleType GetScaleType(Aspect aspect)
        {
            switch (aspect)
            {
                case Aspect.Fill:
                    return ScaleType.FitXy;
                case Aspect.AspectFill:
                    return ScaleType.CenterCrop;
                case Aspect.AspectFit:
                default:
                    return ScaleType.FitCenter;
            }
        }

        /// <summary>
        /// After this, a load still in flight finds mainHandler null and posts nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.NativeImage = null;
                this.mainHandler = null;
                GC.SuppressFinalize(this);
            }

            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// Image loading for images held in the store database.
    /// </summary>
    internal class StoreDatabaseImageSourceHandler : IImageSourceHandler
    {
        /// <summary>
        /// Only StoreDatabaseImageSource is accepted, others throw NotSupportedException; any
        /// exception while loading returns null, and the cancellation token is not read.
        /// </summary>
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Android.Content.Context context, System.Threading.CancellationToken cancelationToken = default(System.Threading.CancellationToken))
        {
            if (imagesource is StoreDatabaseImageSource i)
            {
                try
                {
                    var img = await i.GetImage();
                    if (img != null)
                    {
                        var stream = await img.GetThumbnailStreamAsync();
                        var mStream = new System.IO.MemoryStream();

                        await stream.CopyToAsync(mStream);
                        stream.Dispose();
                        mStream.Dispose();

                        Bitmap destImage = null;
                        var retryCount = 0;

                        // Three attempts: retryCount is compared before incrementing, passing at
                        // 0, 1 and 2. A null result or OutOfMemoryError forces .NET and Java
                        // collections, then waits 500·n ms plus a random part below 500·n, n being
                        // the attempt: 500–1000 ms after the first, 1500–3000 ms after the third.
                        while (destImage == null && retryCount++ < 3)
                        {
                            try
                            {
                                // The reqWidth and reqHeight parameters are arbitrary
                                destImage = await ImageHelper.LoadScaledDownBitmapForDisplayAsync(mStream.ToArray(), 1024, 1024);
                            }
                            catch (Java.Lang.OutOfMemoryError)
                            {
                            }

                            if (destImage == null)
                            {
                                System.GC.Collect();
                                Java.Lang.JavaSystem.Gc();
                                await Task.Delay(((int)(Java.Lang.Math.Random() * 500 * retryCount)) + (500 * retryCount));
                            }
                        }
                        return destImage;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }

            throw new NotSupportedException();
        }
    }
}
