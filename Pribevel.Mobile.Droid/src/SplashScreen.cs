/*
 * Launcher activity that shows the splash layout while MvvmCross starts, then opens MainActivity;
 * NoHistory keeps it off the back stack.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Droid.Helper;
using MvvmCross.Forms.Platforms.Android.Views;
using Plugin.CurrentActivity;


namespace Pribevel.Mobile.Droid
{
    [Activity(MainLauncher = true, Theme = "@style/MyTheme.Splash", Label = "Pribevel Mobile", Icon = "@drawable/icon", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxFormsSplashScreenActivity<Setup, CoreApp, App>
    {
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }

        protected override Task RunAppStartAsync(Bundle bundle)
        {
            // MainActivity is started and the current-activity plugin pointed at this activity
            // before the base start-up runs.
            StartActivity(typeof(MainActivity));
            CrossCurrentActivity.Current.Init(this, bundle);
            return base.RunAppStartAsync(bundle);
        }
    }
}
