// Stand-in for MvvmCross.Forms' Android setup. One setup runs in the process: the splash-screen activity
// creates it with the application context and initialises it once (after Forms.Init), the Forms activity
// shows its FormsApplication. On top of MvxFormsSetup it registers the current top activity as a platform
// service and builds the core and Forms applications from their types.
using Android.Content;
using MvvmCross.Forms.Core;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Platforms.Android.Core
{
    public abstract class MvxFormsAndroidSetup : MvxFormsSetup
    {
        static readonly object instanceLock = new object();

        /// <summary>
        /// The setup of the process, once it is initialised.
        /// </summary>
        public static MvxFormsAndroidSetup Instance { get; private set; }

        public Context ApplicationContext { get; private set; }

        /// <summary>
        /// Creates and initialises the process' setup the first time; later calls return it.
        /// </summary>
        public static MvxFormsAndroidSetup EnsureInitialized<TSetup>(Context applicationContext) where TSetup : MvxFormsAndroidSetup, new()
        {
            lock (instanceLock)
            {
                if (Instance == null)
                {
                    var setup = new TSetup { ApplicationContext = applicationContext };
                    setup.Initialize();
                    Instance = setup;
                }
                return Instance;
            }
        }

        protected override void InitializePlatformServices()
        {
            InitializeAndroidCurrentTopActivity();
            base.InitializePlatformServices();
        }

        protected virtual IMvxAndroidCurrentTopActivity CreateAndroidCurrentTopActivity()
        {
            return new MvxLifecycleMonitorCurrentTopActivity(ApplicationContext as global::Android.App.Application);
        }

        protected virtual void InitializeAndroidCurrentTopActivity()
        {
            Mvx.IoCProvider.RegisterSingleton(CreateAndroidCurrentTopActivity());
        }
    }

    public abstract class MvxFormsAndroidSetup<TApplication, TFormsApplication> : MvxFormsAndroidSetup
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return new TApplication();
        }

        protected override Xamarin.Forms.Application CreateFormsApplication()
        {
            return new TFormsApplication();
        }
    }
}
