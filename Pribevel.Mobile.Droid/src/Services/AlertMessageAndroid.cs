/*
 * Shows long or short toast messages for the core app's alert service.
 */
using Android.OS;
using Android.Util;
using Android.Widget;
using Pribevel.Mobile.Core.Services;
using Java.Lang;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.AlertMessageAndroid))]
namespace Pribevel.Mobile.Droid.Services
{
    public class AlertMessageAndroid : IAlertMessage
    {
        public void LongAlert(string message)
        {
            // Posting to a main-looper handler lets any thread show a toast; the application
            // context is used, so no Activity is needed.
            Android.OS.Handler mainLooper = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            Java.Lang.Runnable myRunnable = new Java.Lang.Runnable(() => {
                Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
            });
            mainLooper.Post(myRunnable);
        }

        public void ShortAlert(string message)
        {
            Android.OS.Handler mainLooper = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            Java.Lang.Runnable myRunnable = new Java.Lang.Runnable(() => {
                Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
            });
            mainLooper.Post(myRunnable);
        }
    }
}
