using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// Asks another app of the device for a picture (the gallery picks one, the system camera takes one)
    /// and hands back its file. An intermediate activity starts the request, since only an activity
    /// receives the answer.
    /// </summary>
    [Activity]
    public class MediaPickerActivity : Activity
    {
        const string ExtraRequestId = "pribevel.request";
        const string ExtraTakePhoto = "pribevel.take";
        const string ExtraOutputPath = "pribevel.output";
        const int RequestCode = 1;

        static readonly ConcurrentDictionary<int, TaskCompletionSource<string>> _requests = new ConcurrentDictionary<int, TaskCompletionSource<string>>();
        static int _lastRequestId;

        /// <summary>
        /// Lets the user pick an image from the gallery; it is copied into the app's pictures folder.
        /// Null when cancelled.
        /// </summary>
        public static Task<string> PickPhotoAsync()
        {
            return Request(false);
        }

        /// <summary>
        /// Lets the user take a picture with the system camera into the app's pictures folder. Null
        /// when cancelled.
        /// </summary>
        public static Task<string> TakePhotoAsync()
        {
            return Request(true);
        }

        static Task<string> Request(bool takePhoto)
        {
            var id = Interlocked.Increment(ref _lastRequestId);
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _requests[id] = tcs;

            var context = Application.Context;
            var intent = new Intent(context, typeof(MediaPickerActivity));
            intent.PutExtra(ExtraRequestId, id);
            intent.PutExtra(ExtraTakePhoto, takePhoto);
            intent.PutExtra(ExtraOutputPath, NewPictureFile(context, ".jpg"));
            context.StartActivity(intent);
            return tcs.Task;
        }

        static string NewPictureFile(Context context, string extension)
        {
            var folder = context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).Path;
            return Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + extension);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Intent request;
            if (Intent.GetBooleanExtra(ExtraTakePhoto, false))
            {
                request = new Intent(MediaStore.ActionImageCapture);
                request.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(new Java.IO.File(Intent.GetStringExtra(ExtraOutputPath))));
            }
            else
            {
                request = new Intent(Intent.ActionPick);
                request.SetType("image/*");
            }
            StartActivityForResult(request, RequestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            string file = null;
            Exception error = null;
            try
            {
                if (requestCode == RequestCode && resultCode == Result.Ok)
                {
                    var output = Intent.GetStringExtra(ExtraOutputPath);
                    if (Intent.GetBooleanExtra(ExtraTakePhoto, false))
                    {
                        file = File.Exists(output) ? output : null;
                    }
                    else if (data?.Data != null)
                    {
                        // The gallery keeps its own file; the app works on a copy.
                        var extension = Path.GetExtension(data.Data.Path);
                        file = Path.ChangeExtension(output, string.IsNullOrEmpty(extension) ? ".jpg" : extension);
                        using (var source = ContentResolver.OpenInputStream(data.Data))
                        using (var target = File.Create(file))
                        {
                            source.CopyTo(target);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            if (_requests.TryRemove(Intent.GetIntExtra(ExtraRequestId, 0), out var tcs))
            {
                if (error != null)
                    tcs.SetException(error);
                else
                    tcs.SetResult(file);
            }
            Finish();
        }
    }
}
