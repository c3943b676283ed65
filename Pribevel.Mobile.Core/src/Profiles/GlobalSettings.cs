/*
 * A profile type holding device-wide login state: the active and last-used user, whether anyone
 * has logged in, saved credentials per user, and optional camera field-of-view calibration values.
 */
using System;
using System.Collections.Generic;
using Pribevel.Profiles;
using Newtonsoft.Json;

namespace Pribevel.Mobile.Core.Profiles
{
    public class GlobalSettings : BaseProfile
    {
        public string ActiveUsername { get; set; }

        public Guid ActiveUserId { get; set; } = Guid.Empty;

        public bool HasEverLoggedIn { get; set; }

        public string LastUsername { get; set; }


        public bool LastRememberLogin { get; set; }

        /// <summary>
        /// Keys compare case-insensitively, so "Bob" and "bob" share one entry.
        /// </summary>
        public Dictionary<string, UserCreds> Users { get; set; } = new Dictionary<string, UserCreds>(StringComparer.InvariantCultureIgnoreCase);

        public double? CameraFOVCalibrationFaceDistance { get; set; }

        public double? CameraFOVCalibrationPixelDistance { get; set; }
    }
}
