using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(AppCollection.Name)]
    public class ProfilesViewModelTests
    {
        private readonly AppDriver _app;

        public ProfilesViewModelTests(AppDriver app)
        {
            _app = app;
        }

        /// <summary>
        /// The profiles screen lists the stored profiles with the active one marked, and a tap
        /// makes the tapped profile the active one.
        /// </summary>
        [Fact]
        public async Task SelectProfile_MakesItTheActiveProfile()
        {
            await _app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            var profileService = Mvx.IoCProvider.Resolve<IProfileService>();
            var first = profileService.ActiveProfile.Id;
            try
            {
                // On the UI thread, where the app runs its view models.
                await ActivityHost.Run(async () =>
                {
                    var second = new MobileProfile { Id = Guid.NewGuid(), Name = "Second" };
                    await profileService.Manager.SaveProfileAsync(second, MobileProfileSerializer.Current);
                    var viewModel = (ProfilesViewModel)Mvx.IoCProvider.IoCConstruct(typeof(ProfilesViewModel));
                    await viewModel.Initialize();
                    Assert.Equal(new[] { first }, viewModel.Profiles.Where(p => p.Selected).Select(p => p.Id));

                    await viewModel.SelectProfileCommand.ExecuteAsync(second.Id);

                    Assert.Equal(second.Id, profileService.ActiveProfile.Id);
                    Assert.Equal(new[] { second.Id }, viewModel.Profiles.Where(p => p.Selected).Select(p => p.Id));
                });
            }
            finally
            {
                await ActivityHost.Run(() => profileService.ChangeActiveProfile(first));
                await _app.SignOut();
            }
        }
    }
}
