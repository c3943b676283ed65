using SQLite;

namespace Pribevel.Store.DB.Entities
{
    internal class LocalImageType : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// Mobile rows carry their target imagery type id here.
        /// </summary>
        [NotNull]
        public string ImageryTypeId { get; set; }

        public string Name { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
