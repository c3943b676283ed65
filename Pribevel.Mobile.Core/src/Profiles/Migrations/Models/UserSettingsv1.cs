/*
 * User settings on top of BaseUserProfile: camera source choices, field mode, capture interval,
 * syncing, collection and depth options. Defaults are set by the property initializers.
 */
using Pribevel.Cameras;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Profiles.Migrations.Models
{
    public class UserSettingsv1 : BaseUserProfile
    {
        public bool UseInternalCamera { get; set; } = true;
        public bool UseGoProCamera { get; set; }
        public bool UseImageGallery { get; set; }
        public bool UseInternalCameraNoPrompt { get; set; }
        public bool FieldModeAutoExposureOn { get; set; } = true;
        public bool FieldModeShowCount { get; set; }
        public bool UseDefaultInterval { get; set; }
        public double? DefaultInterval { get; set; }
        /// <summary>
        /// Yields DefaultInterval only when UseDefaultInterval is true; for example, false with 5.0
        /// gives null.
        /// </summary>
        public double? DefaultIntervalIfUsed => (UseDefaultInterval) ? DefaultInterval : null;
        public bool AutoSyncing { get; set; }
        public bool AutoSyncingWiFiOnly { get; set; } = true;
        public int KeepSyncedPhotoCount { get; set; } = 2000;
        public bool UseCloudCollections { get; set; }
        
        /// <summary>
        /// Each construction asks the Xamarin.Forms DependencyService for IGetCameraSettings. If
        /// none is registered, Get returns null and the initializer throws NullReferenceException.
        /// </summary>
        public CameraSettings InternalCameraSettings { get; set; } = DependencyService.Get<IGetCameraSettings>().InternalCameraNoPrompt();

        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CameraOrientation CameraOrientation { get; set; }

        public bool AllowCollectionCreation { get; set; } = true;
        
        public bool UseAutoIncrement { get; set; } = true;
        public bool IncrementStartAndEndDepth { get; set; } = true;
    }
}
