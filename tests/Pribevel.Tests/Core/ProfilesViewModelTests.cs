using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(CoreCollection.Name)]
    public class ProfilesViewModelTests
    {
        public ProfilesViewModelTests(CoreAppFixture fixture)
        {
        }

        /// <summary>
        /// The profiles screen lists the stored profiles with the active one marked, and a tap
        /// makes the tapped profile the active one.
        /// </summary>
        [Fact]
        public async Task SelectProfile_MakesItTheActiveProfile()
        {
            var profileService = Mvx.IoCProvider.Resolve<IProfileService>();
            var first = profileService.ActiveProfile.Id;
            var second = new MobileProfile { Id = Guid.NewGuid(), Name = "Second" };
            await profileService.Manager.SaveProfileAsync(second, MobileProfileSerializer.Current);
            var viewModel = (ProfilesViewModel)Mvx.IoCProvider.IoCConstruct(typeof(ProfilesViewModel));
            await viewModel.Initialize();
            Assert.Equal(new[] { first }, viewModel.Profiles.Where(p => p.Selected).Select(p => p.Id));

            try
            {
                await viewModel.SelectProfileCommand.ExecuteAsync(second.Id);

                Assert.Equal(second.Id, profileService.ActiveProfile.Id);
                Assert.Equal(new[] { second.Id }, viewModel.Profiles.Where(p => p.Selected).Select(p => p.Id));
            }
            finally
            {
                await profileService.ChangeActiveProfile(first);
            }
        }
    }
}
