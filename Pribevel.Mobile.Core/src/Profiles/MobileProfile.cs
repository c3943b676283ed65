using System.Collections.Generic;
using Pribevel.Cameras;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Profiles
{
    public class MobileProfile : BaseProfile
    {
        public bool IsValid { get; set; }

        public string ValidationMessage { get; set; } = string.Empty;

        public List<MobileProfileWorkspace> Workspaces { get; set; } = new List<MobileProfileWorkspace>();

        public List<MobileProfileImageryType> ImageryTypes { get; set; } = new List<MobileProfileImageryType>();

        ////these 3 actually need to be here, they are NOT SAME as other PROPERTIES
        public bool OnlyUploadWhenCollectionExists { get; set; } = true;
        public bool UseInternalCamera { get; set; } = true;
        public bool FieldModeAutoExposureOn { get; set; } = true;

        public bool UseGoProCamera { get; set; } = false;

        public bool UseImageGallery { get; set; } = false;

        public bool UseInternalCameraNoPrompt { get; set; } = false;

        public bool UseNeoSpectraScanner { get; set; }

        public int KeepSyncedPhotoCount { get; set; } = 2000;

        public bool FieldModeShowCount { get; set; }

        public CameraSettings CommonCameraSettings { get; set; } = new CameraSettings();
        /// <summary>
        /// This is resolved through DependencyService on every construction, including
        /// deserialisation, so Xamarin.Forms and an IGetCameraSettings implementation must be
        /// registered before a profile is created.
        /// </summary>
        public CameraSettings InternalCameraSettings { get; set; } = DependencyService.Get<IGetCameraSettings>().InternalCameraNoPrompt();

        /// <summary>
        /// Null means no default interval has been set.
        /// </summary>
        public double? DefaultInterval { get; set; } = null;

        public bool AllowCollectionCreation { get; set; } = true;

        /// <summary>
        /// This is for the NeoSpectraScanner, not sure if we need it
        /// </summary>
        public bool UseCloudCollections { get; set; } = false;

        public bool UseAutoIncrement { get; set; } = true;

        /// <summary>
        /// This is for Neospectra Field Mode. 
        /// </summary>
        public bool AutoIncrementUp { get; set; } = true;

        /// <summary>
        /// This is for Neospectra Field Mode. 
        /// </summary>
        public bool IncrementStartAndEndDepth { get; set; } = true;

        /// <summary>
        /// Allow site location to set the features instead of the camera GPS location.
        /// </summary>
        public bool UseSurveyedLocation { get; set; }

        /// <summary>
        /// Stored by name instead of by number, so adding or reordering enum members does not
        /// change the meaning of saved profiles; renaming a member does break them.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CameraOrientation CameraOrientation { get; set; }

        /// <summary>
        /// The default ruler length in whatever the unit of measurement is on the master collection.
        /// </summary>
        public double DefaultRulerLength { get; set; }
    }

    public class MobileProfileImageryType
    {
        public string Name { get; set; }

        public List<MobileProfileImageType> ImageTypes { get; set; } = new List<MobileProfileImageType>();
    }
}
