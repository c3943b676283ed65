/*
 * sqlite-net mapping of the SerializedProfile table. Id is the primary key, JsonText must not be
 * null, and ProfileType says which profile the JSON holds.
 */
using SQLite;

namespace Pribevel.Mobile.Core.Profiles.Migrations.Models
{
    [Table("SerializedProfile")]
    internal class SerializedProfilev1
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string ProfileType { get; set; }
        public bool ReadOnly { get; set; }
        public bool Hidden { get; set; }
        [NotNull]
        public string JsonText { get; set; }
        public string UserId { get; set; }
    }
}
