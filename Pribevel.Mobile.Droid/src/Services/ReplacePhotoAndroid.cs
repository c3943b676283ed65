/*
 * Retakes the photo for an imagery target through PhotoTaker and returns its result; a null target
 * returns false without taking a photo.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Pribevel.Cameras;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Utils;
using MvvmCross;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.ReplacePhotoAndroid))]
namespace Pribevel.Mobile.Droid.Services
{
    public class ReplacePhotoAndroid : IReplacePhoto
    {
        /// <summary>
        /// Each call builds a new PhotoTaker from the given store and profile services.
        /// </summary>
        public async Task<bool> ReplacePhoto(ImageryTarget imageryTarget, IStoreProvider storeProvider, IProfileService profileService)
        {
            if (imageryTarget == null)
                return false;

            // The replacement is taken with the internal camera (forced), so the no-prompt camera
            // needs no initialising here.
            var replaceResult = await new PhotoTaker(
                    initializeNoPromptCamera: () => Task.FromResult<ICamera>(null), storeProvider, profileService).TakePhotoAndSave(true,
                        imageryTarget);
            return replaceResult;
        }
    }
}
