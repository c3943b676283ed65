/*
 * Copies cloud profiles onto the device when the client reports it is online and signed in. The
 * generic DownloadProfiles only runs the download with a serializer the caller supplies.
 * DownloadCloudProfiles first sets the user context on the shared MobileProfileSerializer.Current,
 * downloads, records each drawing feature type in the local store, reloads lookups and then
 * notifies the profile watcher. When the client is offline, or no user context is returned,
 * nothing is downloaded or changed.
 */
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Profiles;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Services;

namespace Pribevel.Mobile.Core.Services
{
    using System;

    public class CloudProfileMirrorService : ICloudProfileMirrorService
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IProfileService _profileService;
        private readonly IUserContextProvider _userContextProvider;
        private readonly Pribevel.Store.IStoreProvider _storeProvider;
        private readonly IProfileWatcherService _profileWatcherService;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public CloudProfileMirrorService(IPribevelClientProvider clientProvider, IProfileService profileService,
            IUserContextProvider userContextProvider, Pribevel.Store.IStoreProvider storeProvider,
            IProfileWatcherService profileWatcherService)
        {
            this._clientProvider = clientProvider
                ?? throw new ArgumentNullException(nameof(clientProvider));
            this._profileService = profileService
                ?? throw new ArgumentNullException(nameof(profileService));
            this._userContextProvider = userContextProvider
                ?? throw new ArgumentNullException(nameof(userContextProvider));
            this._storeProvider = storeProvider
                ?? throw new ArgumentNullException(nameof(storeProvider));
            this._profileWatcherService = profileWatcherService
                ?? throw new ArgumentNullException(nameof(profileWatcherService));
        }

        public async Task DownloadProfiles<P>(IProfileSerializer<P> profileSerializer) where P : BaseProfile, new()
        {
            var isOnline = await this._clientProvider.IsOnlineAndSignedIn(true);
            if (isOnline)
            {
                // The downloaded profiles are discarded here: unlike DownloadCloudProfiles, no
                // feature types are saved, no lookups are reloaded and no watcher is notified.
                await this._profileService.Manager.DownloadCloudProfiles(this._clientProvider.Client, profileSerializer, "pribevel-mobile");
            }
        }

        public async Task DownloadCloudProfiles()
        {
            var isOnline = await this._clientProvider.IsOnlineAndSignedIn(true);
            if (isOnline)
            {
                var userContext = await _userContextProvider.GetUserContext();
                if (userContext != null)
                {
                    // The serializer is one shared instance, so its context is assigned before it
                    // is passed to the download.
                    MobileProfileSerializer.Current.UserContext = userContext;

                    var profiles = await _profileService.Manager.DownloadCloudProfiles(
                        _clientProvider.Client,
                        MobileProfileSerializer.Current, "pribevel-mobile");

                    // Feature types are saved before lookups are reloaded and ProfileChanged is
                    // raised, so the notification comes after the store has been updated.
                    await this.ProcessProfileFeatureTypes(profiles);

                    // Reloads every lookup into the store's own Lookups collection.
                    await this._storeProvider.Store.GetAllLookups(this._storeProvider.Store.Lookups);
                    this._profileWatcherService.ProfileChanged();
                }
            }
        }

        /// <summary>
        /// Walks profile, imagery type, image type, mapping and feature type, and keys each local
        /// record on the mapping name plus the feature name, compared without regard to case.
        /// </summary>
        private async Task ProcessProfileFeatureTypes(System.Collections.Generic.IEnumerable<Profiles.MobileProfile> profiles)
        {
            // Read once before the loops; records created during the walk are not added to this
            // list, so a pair that appears twice across profiles gets two new records, each with
            // its own Id.
            var localFeatureTypes =
                    await this._storeProvider.Store.GetAllLocalFeatureTypesAsync();

            foreach (var profile in profiles)
            {
                foreach (var imageType in profile.ImageryTypes)
                foreach (var drawingFeature in imageType.ImageTypes)
                {
                    foreach (var mapping in drawingFeature.Mappings)
                    {
                        // Only mappings whose type is "drawing", in any letter case, produce local
                        // feature types.
                        if (string.Equals(mapping.MappingType, "drawing", StringComparison.InvariantCultureIgnoreCase))
                        {
                            foreach (var featureType in mapping.FeatureTypes)
                            {
                                // A feature type with an empty or blank shape type is skipped, so
                                // it is neither created nor updated.
                                if (!string.IsNullOrWhiteSpace(featureType.ShapeType))
                                {
                                    var localFeatureType =
                                        localFeatureTypes.FirstOrDefault(ft =>
                                            StringHelper.EqualsIgnoreCase(ft.DefinitionName, mapping.Name) &&
                                            StringHelper.EqualsIgnoreCase(ft.FeatureName, featureType.Name));

                                    if (localFeatureType == null)
                                    {
                                        // Id and FeatureTypeId each get a separate new GUID.
                                        localFeatureType = new LocalFeatureTypeModel
                                        {
                                            Id = Guid.NewGuid(),
                                            FeatureTypeId = Guid.NewGuid(),
                                            DefinitionName = mapping.Name,
                                            FeatureName = featureType.Name,
                                            Shape = featureType.ShapeType,
                                            Colour = featureType.Colour
                                        };
                                    }
                                    else
                                    {
                                        localFeatureType.Shape = featureType.ShapeType;
                                        localFeatureType.Colour = featureType.Colour;
                                    }

                                    // The record is saved in both branches, even when its shape
                                    // and colour are unchanged.
                                    await this._storeProvider.Store.SaveOrUpdateLocalFeatureTypeAsync(localFeatureType);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
