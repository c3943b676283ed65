/*
 * Works with files through Android document URIs. SaveFileUriRequest opens the system
 * create-document picker. The chosen URI does not come back from that call: it arrives later
 * through the current activity's ActivityResultCalled event, which the constructor subscribes to.
 * OnActivityResultCalled then publishes it as a SaveFileUriResponse on the event service. The
 * other methods take such a URI string to check existence, read the display name, delete the file
 * or open an output stream. Dispose removes the event handler.
 */
using Android.Content;
using Android.Net;
using AndroidX.DocumentFile.Provider;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Forms.Platforms.Android.Views.Base;
using MvvmCross.Platforms.Android.Views.Base;
using Plugin.CurrentActivity;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.MobileFileSystemService))]
namespace Pribevel.Mobile.Droid.Services
{
    public class MobileFileSystemService : IMobileFileSystemService, IDisposable
    {
        /// <summary>
        /// Tags the picker launch so that OnActivityResultCalled can ignore results from other
        /// activity requests.
        /// </summary>
        private const int REQUEST_CODE_CREATE_DOCUMENT = 2;

        private bool _disposedValue;

        public MobileFileSystemService()
        {
            // The handler is attached only when the current activity is this MvvmCross
            // event-source type; otherwise no picker result is ever published.
            var currentActivity = CrossCurrentActivity.Current.Activity as MvxEventSourceFormsAppCompatActivity;
            if (currentActivity != null)
            {
                currentActivity.ActivityResultCalled += OnActivityResultCalled;
            }
        }

        public void SaveFileUriRequest(string fileName, string mimeType)
        {
            var intent = new Intent(Intent.ActionCreateDocument);
            intent.SetType(mimeType);
            intent.PutExtra(Intent.ExtraTitle, fileName);
            intent.PutExtra("android.content.extra.SHOW_ADVANCED", true);
            intent.PutExtra("android.content.extra.FANCY", true);
            intent.PutExtra("android.content.extra.SHOW_FILESIZE", true);

            // Returns immediately; the URI is delivered later through OnActivityResultCalled.
            CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, REQUEST_CODE_CREATE_DOCUMENT);
        }

        public bool UriExists(string uriString)
        {
            var uri = Android.Net.Uri.Parse(uriString);
            var documentFile = DocumentFile.FromSingleUri(CrossCurrentActivity.Current.AppContext, uri);

            // A null DocumentFile counts as a missing file.
            return documentFile?.Exists() ?? false;
        }

        public string GetFileNameFromUri(string uriString)
        {
            var uri = Android.Net.Uri.Parse(uriString);
            var documentFile = DocumentFile.FromSingleUri(CrossCurrentActivity.Current.AppContext, uri);

            // A missing file yields an empty string, not null.
            if (documentFile == null || !documentFile.Exists())
            {
                return string.Empty;
            }

            return documentFile.Name;
        }

        public bool DeleteFileByUri(string uriString)
        {
            var uri = Android.Net.Uri.Parse(uriString);
            var documentFile = DocumentFile.FromSingleUri(CrossCurrentActivity.Current.AppContext, uri);

            // A missing file returns false without calling Delete.
            if (documentFile == null || !documentFile.Exists())
            {
                return false;
            }

            return documentFile.Delete();
        }

        public Stream RequestUriOutputStream(string uriString)
        {
            var uri = Android.Net.Uri.Parse(uriString);
            return CrossCurrentActivity.Current.AppContext.ContentResolver.OpenOutputStream(uri);
        }

        private void OnActivityResultCalled(object sender, MvxValueEventArgs<MvxActivityResultParameters> e)
        {
            // A cancelled picker or a result for another request code is dropped silently, so
            // subscribers receive no response.
            if (e.Value.ResultCode == Android.App.Result.Ok && e.Value.RequestCode == REQUEST_CODE_CREATE_DOCUMENT)
            {
                // If no IEventService is registered, the chosen URI is discarded.
                Mvx.IoCProvider.TryResolve(out IEventService eventService);

                if (eventService != null)
                {
                    eventService.Publish(new SaveFileUriResponse(e.Value.Data.Data.ToString()));
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Looks up the current activity again rather than reusing the one the
                    // constructor subscribed to.
                    var currentActivity = CrossCurrentActivity.Current.Activity as MvxEventSourceFormsAppCompatActivity;
                    if (currentActivity != null)
                    {
                        currentActivity.ActivityResultCalled -= OnActivityResultCalled;
                    }
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
