using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using MvvmCross;
using MvvmCross.ViewModels;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Pribevel.Store;
using Pribevel.Store.Mirror;
using Pribevel.Store.Services;
using Pribevel.Store.Uploading;
using Pribevel.Store.Validation;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using Pribevel.Utils.Support;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(AppCollection.Name)]
    public class CoreAppTests
    {
        private readonly AppDriver _fixture;

        public CoreAppTests(AppDriver fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Everything CoreApp registers itself, and every service its "Service" scan registers,
        /// can be built from the container. The platform services it takes from
        /// DependencyService come with the Android head and are left out.
        /// </summary>
        [Theory]
        [InlineData(typeof(IAppConfiguration))]
        [InlineData(typeof(IDataProtectionService))]
        [InlineData(typeof(IUserDialogs))]
        [InlineData(typeof(IBase64Service))]
        [InlineData(typeof(ICacheProvider))]
        [InlineData(typeof(IImageMetadataService))]
        [InlineData(typeof(IAuthorisationService))]
        [InlineData(typeof(IPribevelClientProvider))]
        [InlineData(typeof(IProfileManagerProvider<GlobalSettings, UserSettings>))]
        [InlineData(typeof(IStoreEventService))]
        [InlineData(typeof(IStoreProvider))]
        [InlineData(typeof(IStoreUploadManager))]
        [InlineData(typeof(IStoreMirrorManager))]
        [InlineData(typeof(IMirrorManager))]
        [InlineData(typeof(IUploadManager))]
        [InlineData(typeof(IUploadService))]
        [InlineData(typeof(IProfileService))]
        [InlineData(typeof(IUserContextStore))]
        [InlineData(typeof(IUserContextProvider))]
        [InlineData(typeof(IValidationManager))]
        [InlineData(typeof(IMemoryImageHelper))]
        [InlineData(typeof(INeoSpectraScanner))]
        [InlineData(typeof(ISupportPackageHelper))]
        [InlineData(typeof(IRemoteUploadService))]
        [InlineData(typeof(ICloudProfileMirrorService))]
        [InlineData(typeof(ICompassService))]
        [InlineData(typeof(ICsvWriterService))]
        [InlineData(typeof(IDialogService))]
        [InlineData(typeof(IEventService))]
        [InlineData(typeof(IExifService))]
        [InlineData(typeof(IImagesService))]
        [InlineData(typeof(ILoginService))]
        [InlineData(typeof(IProfileWatcherService))]
        [InlineData(typeof(ISelectedCollectionService))]
        [InlineData(typeof(ISelectedImageService))]
        [InlineData(typeof(ISelectedSurveyStationService))]
        [InlineData(typeof(ISyncService))]
        [InlineData(typeof(IMvxAppStart))]
        public void Initialize_RegistersAServiceThatResolves(Type serviceType)
        {
            Assert.NotNull(Mvx.IoCProvider.Resolve(serviceType));
        }

        [Fact]
        public void Initialize_KeepsTheDataInTheGivenFolder()
        {
            Assert.StartsWith(_fixture.DataFolder, Mvx.IoCProvider.Resolve<IAppConfiguration>().DataFolder);
        }

        [Fact]
        public async Task ProfileService_SavedProfileComesBack()
        {
            await _fixture.SignIn(CloudFixture.UserName, CloudFixture.Password);
            try
            {
                var profileService = Mvx.IoCProvider.Resolve<IProfileService>();
                var id = profileService.ActiveProfile.Id;

                // On the UI thread, where the app uses its services.
                await ActivityHost.Run(() => profileService.UpdateActiveProfile(profile => profile.KeepSyncedPhotoCount = 1234));

                var stored = await ActivityHost.Run(() => profileService.Manager.GetProfileByIdAsync(id, MobileProfileSerializer.Current));
                Assert.Equal(1234, stored.KeepSyncedPhotoCount);
            }
            finally
            {
                await _fixture.SignOut();
            }
        }

        /// <summary>
        /// The stored password is kept encrypted and reads back as typed.
        /// </summary>
        [Fact]
        public void DataProtection_ProtectedPasswordReadsBack()
        {
            var protection = Mvx.IoCProvider.Resolve<IDataProtectionService>();
            var password = new NetworkCredential("", "pässwörd 123").SecurePassword;

            var stored = protection.Protect(password);

            Assert.DoesNotContain("pässwörd", Encoding.UTF8.GetString(stored));
            Assert.Equal("pässwörd 123", new NetworkCredential("", protection.Unprotect(stored)).Password);
        }
    }
}
