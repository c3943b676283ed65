// Stand-in for MvvmCross' MvxApplication and app start. Initialize makes the registrations,
// RegisterAppStart names the first view model; a setup (MvvmCross.Forms.Core.MvxFormsSetup)
// resolves IMvxAppStart and starts it, which runs Startup and navigates to that view model.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();

        Task Startup();

        void Reset();
    }

    public interface IMvxAppStart
    {
        Task StartAsync();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual Task Startup()
        {
            return Task.CompletedTask;
        }

        public virtual void Reset()
        {
        }

        /// <summary>The creatable classes of the application's own assembly.</summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return GetType().Assembly.CreatableTypes();
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>(this));
        }
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxApplication _application;

        public MvxAppStart(IMvxApplication application)
        {
            _application = application;
        }

        public async Task StartAsync()
        {
            await _application.Startup();
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel>();
        }
    }
}
