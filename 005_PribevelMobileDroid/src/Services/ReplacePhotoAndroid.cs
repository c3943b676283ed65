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

namespace Pribevel.Mobile.Droid.Services
{
    public class ReplacePhotoAndroid : IReplacePhoto
    {
        public async Task<bool> ReplacePhoto(ImageryTarget imageryTarget, IStoreProvider storeProvider, IProfileService profileService)
        {
            if (imageryTarget == null)
                return false;

            // The camera factory returns null, so PhotoTaker is driven without a live camera for
            // the replacement.
            var replaceResult = await new PhotoTaker(
                    getCameraMethod: () => Task.FromResult<ICamera>(null), storeProvider, profileService).TakePhotoAndSave(true,
                        imageryTarget);
            return replaceResult;
        }
    }
}
