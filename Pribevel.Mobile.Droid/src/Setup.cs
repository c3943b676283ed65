/*
 * Configures the MvvmCross Forms setup for Android, binding CoreApp and the Forms App. Creating
 * the Forms application initialises the current-activity plugin with the application context and
 * the OxyPlot renderer; before the MvvmCross app is created, the no-prompt internal camera device
 * manager is registered.
 */
using Android.Content;
using Android.OS;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Droid.Cameras;
using Pribevel.Mobile.Droid.Helper;
using Pribevel.Mobile.Droid.Services;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Logging;
using Xamarin.Forms;

namespace Pribevel.Mobile.Droid
{
    public class Setup : MvxFormsAndroidSetup<CoreApp, App>
    {
        const string APP_CENTER_ID = "00000000-0000-0000-0000-000000000000";
        protected override MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity CreateAndroidCurrentTopActivity()
        {
            return base.CreateAndroidCurrentTopActivity();
        }

        protected override void InitializeLoggingServices()
        {
            base.InitializeLoggingServices();
        }

        protected override void InitializeAndroidCurrentTopActivity()
        {
            base.InitializeAndroidCurrentTopActivity();
        }

        protected override Application CreateFormsApplication()
        {
            var formsApplication = base.CreateFormsApplication();

            // The type check guards the plugin init: if ApplicationContext is not an Android
            // Application, the plugin is not initialised here.
            if (ApplicationContext is Android.App.Application applicationContext)
            {
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(applicationContext);
            }

            OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
            return formsApplication;
        }
        protected override MvvmCross.ViewModels.IMvxApplication CreateApp()
        {
            // The no-prompt internal camera's device manager; the core app registers the others.
            Pribevel.Cameras.CameraManagerInstance.Current.RegisterDeviceManager(new InternalCameraNoPromptDeviceManager());
            // Registration comes before base.CreateApp so the manager is in place when the app is
            // created.
            return base.CreateApp();
        }
    }
}
