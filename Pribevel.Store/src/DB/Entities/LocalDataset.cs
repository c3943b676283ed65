/*
 * sqlite-net row for LocalDataset; mobile databases fill it from DatasetTarget, copying
 * WorkspaceTargetId into WorkspaceId.
 */
using SQLite;

namespace Pribevel.Store.DB.Entities
{
    internal class LocalDataset : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        [NotNull]
        public string WorkspaceId { get; set; }

        public string Name { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
