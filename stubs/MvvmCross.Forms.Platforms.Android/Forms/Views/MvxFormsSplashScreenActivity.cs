// Stand-in for MvvmCross.Forms' splash-screen activity: shows its layout, initialises Xamarin.Forms and the
// process' setup, then runs the app start (the view model given to RegisterAppStart is shown on the setup's
// Forms application).
using System.Threading.Tasks;
using Android.OS;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Platforms.Android.Views
{
    public abstract class MvxFormsSplashScreenActivity<TMvxAndroidSetup, TApplication, TFormsApplication> : AndroidX.AppCompat.App.AppCompatActivity
        where TMvxAndroidSetup : MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        readonly int resourceId;

        protected MvxFormsSplashScreenActivity(int resourceId)
        {
            this.resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(resourceId);
            Xamarin.Forms.Platform.Android.Forms.Init(this, bundle);
            MvxFormsAndroidSetup.EnsureInitialized<TMvxAndroidSetup>(ApplicationContext);
            StartApp(bundle);
        }

        async void StartApp(Bundle bundle)
        {
            await RunAppStartAsync(bundle);
        }

        protected virtual Task RunAppStartAsync(Bundle bundle)
        {
            return MvxFormsAndroidSetup.Instance.StartAsync();
        }
    }
}
