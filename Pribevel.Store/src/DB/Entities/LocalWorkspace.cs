using SQLite;

namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// sqlite-net row for LocalWorkspace; Readonly is stored in an integer column and, for mobile
    /// databases, copied from WorkspaceTarget.
    /// </summary>
    internal class LocalWorkspace : IIdentifyable, IModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Readonly { get; set; }

        [NotNull]
        public string UserId { get; set; }
    }
}
