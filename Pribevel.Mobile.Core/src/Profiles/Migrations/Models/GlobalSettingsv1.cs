/*
 * Holds the active user's name, Guid id, password and a logged-in flag on top of BaseProfile.
 */
using Pribevel.Profiles;
using Pribevel.Utils;
using System;

namespace Pribevel.Mobile.Core.Profiles.Migrations.Models
{
    public class GlobalSettingsv1 : BaseProfile
    {
        public string ActiveUsername { get; set; }
        public string ActiveEncryptedPassword { get; set; }
        public Guid ActiveUserId { get; set; } = Guid.Empty;
        public bool HasEverLoggedIn { get; set; }

        /// <summary>
        /// The password is stored through Base64.Base64Encode; a null argument clears it, and
        /// GetPassword likewise returns null for a null field.
        /// </summary>
        public void SetPassword(string pwd = null)
        {
            ActiveEncryptedPassword = pwd == null ? null : Base64.Base64Encode(pwd);
        }

        public string GetPassword()
        {

            return (ActiveEncryptedPassword == null) ? null : Base64.Base64Decode(ActiveEncryptedPassword);
        }
    }
}
