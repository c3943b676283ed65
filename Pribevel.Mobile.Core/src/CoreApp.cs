/*
 * Builds the app's dependency container and start-up sequence on MvvmCross. Initialize installs a
 * placeholder telemetry logger and global exception handlers, registers configuration and data
 * protection, and runs profile database migrations. It then registers services either as lazy
 * singletons or as factories over Xamarin.Forms DependencyService platform implementations. After
 * that it enables version tracking, configures telemetry, registers the built-in camera device
 * managers and makes LoginViewModel the first screen. Order matters here: migrations read
 * configuration and data protection from the container, so both must be registered before
 * ApplyProfileMigrations runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Cameras.NeoSpectra;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Profiles.Migrations;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Profiles;
using Pribevel.Store;
using Pribevel.Store.DB.Migrations;
using Pribevel.Store.Mirror;
using Pribevel.Store.Services;
using Pribevel.Store.Uploading;
using Pribevel.Store.Validation;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Telemetry.Extensions;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using Pribevel.Utils.Support;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Pribevel.Mobile.Core
{
	public class CoreApp : MvxApplication
	{
		public override void Initialize()
		{
			// A do-nothing logger goes in first so that TelemetryLogger.Instance is non-null for
			// the migration catch block, which calls it without a null check; ConfigureLogging
			// runs only near the end of Initialize.
			TelemetryLogger.Instance = new DoNothingTelemetry();

			base.Initialize();

			// Both handlers log through TelemetryLogger and flush at once, so failures on
			// background threads and in unawaited tasks are reported as well.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
			TaskScheduler.UnobservedTaskException += OnTaskSchedulerUnobervedTaskException;

			// A factory registration defers the DependencyService lookup until the interface is
			// resolved, instead of fetching the platform implementation now.
			Mvx.IoCProvider.RegisterType<IEnvironmentHelper>(() => DependencyService.Get<IEnvironmentHelper>());
			Mvx.IoCProvider.RegisterType<IMobileFileSystemService>(() => DependencyService.Get<IMobileFileSystemService>());
			// Must come before ApplyProfileMigrations, which resolves IAppConfiguration to find
			// the data folder.
			RegisterAppConfiguration();

			// Also needed before migrations, because CloudProfileMigration receives this service.
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDataProtectionService, DataProtectionService>();
			Mvx.IoCProvider.RegisterType<INativePlatform>(() => DependencyService.Get<INativePlatform>());

			ApplyProfileMigrations();

			// Scans this application's assembly for creatable classes whose names end in Service
			// and registers each one against its interfaces as a lazy singleton, so none is built
			// until it is first resolved.
			CreatableTypes()
				.EndingWith("Service")
				.AsInterfaces()
				.RegisterAsLazySingleton();

			Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBase64Service, Base64Service>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICacheProvider, CacheProvider>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageMetadataService, ImageMetadataService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthorisationService, AuthorisationService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPribevelClientProvider, PribevelClientProvider>();

			Mvx.IoCProvider.RegisterType<INativeSupport>(() => DependencyService.Get<INativeSupport>());

			Mvx.IoCProvider.RegisterType<ICameraSettingsProvider>(() => DependencyService.Get<ICameraSettingsProvider>());
			
			Mvx.IoCProvider.RegisterType<IEnvironmentHelper>(() => DependencyService.Get<IEnvironmentHelper>());
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProfileManagerProvider<GlobalSettings, UserSettings>, ProfileManagerProvider>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStoreEventService, StoreEventService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStoreProvider, StoreProvider>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStoreUploadManager, StoreUploadManager>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStoreMirrorManager, StoreMirrorManager>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMirrorManager, MirrorManager>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUploadManager, UploadManager>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUploadService, UploadService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProfileService, ProfileService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserContextStore, MemoryUserContextStore>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserContextProvider, UserContextProvider>();

			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IValidationManager, ValidationManager>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMemoryImageHelper, MemoryImageHelper>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INeoSpectraScanner, NeoSpectraScanner>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportPackageHelper, SupportPackageHelper>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRemoteUploadService, RemoteUploadService>();

			Mvx.IoCProvider.RegisterType<IAlertMessage>(() => DependencyService.Get<IAlertMessage>());
			Mvx.IoCProvider.RegisterType<IReplacePhoto>(() => DependencyService.Get<IReplacePhoto>());
			Mvx.IoCProvider.RegisterType<IBitmapService>(() => DependencyService.Get<IBitmapService>());
            Mvx.IoCProvider.RegisterType<IAudioService>(() => DependencyService.Get<IAudioService>());
            VersionTracking.Track();
			ConfigureLogging();

			// Resolving here constructs the store event service during start-up rather than on
			// first use.
			var storeEventService = Mvx.IoCProvider.Resolve<IStoreEventService>();

			// The shared camera manager gets the gallery, internal and embedded device managers
			// here, while NeoSpectraScanner adds the NeoSpectra manager later, on demand.
			var cameraManager = CameraManagerInstance.Current;
			cameraManager.RegisterDeviceManager(new GalleryDeviceManager());
			cameraManager.RegisterDeviceManager(new InternalDeviceManager());
			cameraManager.RegisterDeviceManager(new EmbededDeviceManager(Mvx.IoCProvider.Resolve<ICameraSettingsProvider>()));

			// LoginViewModel is the first view model shown when the app starts.
			RegisterAppStart<LoginViewModel>();
		}

		/// <summary>
		/// Registers a single AppConfiguration instance, so every IAppConfiguration resolve returns
		/// that same object.
		/// </summary>
		private static void RegisterAppConfiguration()
		{
			var config = new AppConfiguration();

			Mvx.IoCProvider.RegisterSingleton<IAppConfiguration>(config);
		}

		/// <summary>
		/// Sets the telemetry source name before TelemetryLogger.Create is called.
		/// </summary>
		private void ConfigureLogging()
		{
			AppInsightsLogger.SourceName = "Pribevel Mobile";
			TelemetryLogger.Create("<app-center-app-secret>", null, null);
		}

		/// <summary>
		/// ExceptionObject is not always an Exception; the as cast then passes null. Flushing
		/// immediately gives buffered telemetry a chance to be sent before the process may end.
		/// </summary>
		private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			TelemetryLogger.Instance?.LogException(e.ExceptionObject as Exception, new Dictionary<string, string>());
			TelemetryLogger.Instance?.Flush();
		}

		/// <summary>
		/// Raised for a faulted task whose exception was never observed; it is logged and flushed
		/// the same way as domain-level failures, with an empty property dictionary.
		/// </summary>
		private void OnTaskSchedulerUnobervedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			TelemetryLogger.Instance?.LogException(e.Exception, new Dictionary<string, string>());
			TelemetryLogger.Instance?.Flush();
		}

		/// <summary>
		/// Opens the profile database at DataFolder combined with the profile manager's file name,
		/// then applies the migrations through a DbMigrationManager labelled MobileMigrations. Any
		/// exception is logged and swallowed, so a failed migration does not stop start-up.
		/// </summary>
		private static void ApplyProfileMigrations()
		{
			try
			{
				var appConfig = Mvx.IoCProvider.Resolve<IAppConfiguration>();
				var datahProtectionService = Mvx.IoCProvider.Resolve<IDataProtectionService>();

				// Without a configuration there is no data folder, so the migrations are skipped.
				if (appConfig != null)
				{
					var dbFileName = ProfileManagerInstance<GlobalSettings, UserSettings>.DatabaseFileName;
					var dbFilePath = System.IO.Path.Combine(appConfig.DataFolder, dbFileName);

					var migrationManager = new DbMigrationManager(dbFilePath, "MobileMigrations");
					// InitialProfileMigration is added before CloudProfileMigration, which is the
					// one that needs the data protection service.
					migrationManager.AddMigration(new InitialProfileMigration());
					migrationManager.AddMigration(new CloudProfileMigration(datahProtectionService));
					migrationManager.ApplyMigrations();
				}
			}
			catch (Exception ex)
			{
				TelemetryLogger.Instance.LogException(ex);
			}
		}

		/// <summary>
		/// Records an application-start event before MvvmCross runs its own start-up; the
		/// null-conditional call tolerates a missing logger.
		/// </summary>
		public		override	Task			Startup()
		{
			TelemetryLogger.Instance?.LogApplicationStart();

			return base.Startup();
		}

		public override void Reset()
		{
			base.Reset();
		}

		static void SetCustomCulture(string cultureCode)
		{

		}
	}
}
