/*
 * Defines the single SQLite table row that holds any profile: its key, name, type key, owning
 * user, read-only and hidden flags, and the profile's JSON text.
 */
using Newtonsoft.Json;
using SQLite;

namespace Pribevel.Profiles.Models
{
    class SerializedProfile
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string ProfileType { get; set; }

        public bool ReadOnly { get; set; } = false;

        public bool Hidden { get; set; } = false;

        [NotNull]
        public string JsonText { get; set; }

        public string UserId { get; set; }
    }
}
