using System;
using System.Collections.Generic;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Per-user settings, holding the profile selected for each profile type, keyed by the type's
    /// name (e.g. "MobileProfile").
    /// </summary>
    public class BaseUserProfile : BaseProfile
    {
        public Dictionary<string, Guid> SelectedProfiles { get; set; } = new Dictionary<string, Guid>();

        /// <summary>
        /// Null when no profile of this type has been selected.
        /// </summary>
        public Guid? GetSelectedProfile(string profileTypeName)
        {
            if (SelectedProfiles != null && SelectedProfiles.TryGetValue(profileTypeName, out var id))
            {
                return id;
            }
            return null;
        }

        public void SetSelectedProfile(string profileTypeName, Guid id)
        {
            if (SelectedProfiles == null)
            {
                SelectedProfiles = new Dictionary<string, Guid>();
            }
            SelectedProfiles[profileTypeName] = id;
        }
    }
}
