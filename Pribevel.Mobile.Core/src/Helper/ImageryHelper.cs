/*
 * Moves the user's saved imagery target to the next depth when the active profile has
 * auto-increment turned on. It works on a clone of the saved target and lets the store adjust that
 * clone using the profile's interval and direction settings together with the previous imagery.
 * The new depths, coordinates and imagery name are written back through SaveUserSettings only when
 * the store reports a change.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Helper
{
    public static class ImageryHelper
    {
        public static async Task AutoIncrementImageryDepth(IStoreProvider storeProvider, IProfileService profileService, ImageryTarget previousImagery)
        {
            // Uses a clone so that a declined adjustment leaves the saved settings as they were.
            var target = profileService.UserSettings.Target.Clone();
            if (profileService.ActiveProfile.UseAutoIncrement)
            {
                var adjustTargetSettings = new AdjustTargetDepthSettings
                {
                    Target = target,
                    DefaultInterval = profileService.ActiveProfile.DefaultInterval,
                    PrevTarget = previousImagery,
                    IncrementStartAndEndDepths = profileService.ActiveProfile.IncrementStartAndEndDepth,
                    IncrementUp = profileService.ActiveProfile.AutoIncrementUp,
                    MatchImageryTypeIntervalOverDefault = true
                };

                if (await storeProvider.Store.AdjustTargetToNextDepth(adjustTargetSettings))
                {
                    await profileService.SaveUserSettings(settings =>
                    {
                        settings.Target.StartDepth = target.StartDepth;
                        settings.Target.EndDepth = target.EndDepth;
                        settings.Target.X = target.X;
                        settings.Target.Y = target.Y;
                        settings.Target.Z = target.Z;
                        settings.Target.ImageryName = target.ImageryName;
                    });
                }
            }
        }
    }
}
