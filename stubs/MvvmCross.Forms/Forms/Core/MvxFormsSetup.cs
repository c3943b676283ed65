// Stand-in for the platform-neutral part of MvvmCross.Forms' setup. A platform setup (such as
// MvxFormsAndroidSetup<TApplication, TFormsApplication>) derives from it, overrides CreateApp
// and CreateFormsApplication, and:
//   1. calls Initialize(): a fresh IoC container; InitializeLoggingServices() (IMvxLogProvider);
//      InitializePlatformServices() (empty: register platform services here); CreateApp(); the
//      navigation service (IMvxNavigationService, MvxFormsNavigationService); CoreApplication.Initialize()
//      (the app's registrations and RegisterAppStart); then CreateFormsApplication(), which
//      becomes Xamarin.Forms' Application.Current (Forms.Init must have run before);
//   2. hosts FormsApplication (its MainPage is what the presenter sets);
//   3. awaits StartAsync(): IMvxAppStart runs CoreApplication.Startup() and navigates to the view
//      model given to RegisterAppStart.
// Pages are looked up in GetViewAssemblies(): the assemblies of the core app, the Forms app and
// the setup.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    public abstract class MvxFormsSetup
    {
        public IMvxApplication CoreApplication { get; private set; }

        public Application FormsApplication { get; private set; }

        public virtual void Initialize()
        {
            var ioc = MvxIoCProvider.Initialize();
            InitializeLoggingServices();
            InitializePlatformServices();
            CoreApplication = CreateApp();
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxFormsNavigationService(ioc, GetViewAssemblies));
            CoreApplication.Initialize();
            FormsApplication = CreateFormsApplication();
        }

        public virtual Task StartAsync()
        {
            return Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
        }

        protected virtual void InitializeLoggingServices()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxLogProvider>(new MvxLogProvider());
        }

        protected virtual void InitializePlatformServices()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract Application CreateFormsApplication();

        protected virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { CoreApplication?.GetType().Assembly, FormsApplication?.GetType().Assembly, GetType().Assembly }
                .Where(a => a != null)
                .Distinct();
        }
    }
}
